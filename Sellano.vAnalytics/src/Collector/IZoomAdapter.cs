/*
 * Each method returns a typed response model for one Zoom call. The list calls take a from/to
 * window and a ZoomMeetingActivityType, and the paged forms take the page to fetch as a number.
 * The batch calls return a sequence of list responses rather than a single one.
 */
using System;
using System.Collections.Generic;

using Sellano.vAnalytics.Collector.Models;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// The Zoom v1 REST calls that the Zoom collectors make through ZoomAdapter.
    /// </summary>
    public interface IZoomAdapter
    {
        /// <summary>
        /// The detailed flag chooses between the plain and the detailed form of the call;
        /// GetWebinars and GetZoomRooms take the same flag.
        /// </summary>
        ZoomGetMeetingsListResponse GetMeetings(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, bool detailed);
        ZoomGetMeetingsListResponse GetMeetingsPageWithQos(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber);
        /// <summary>
        /// Both batch calls take two start times, pollFrom and filterFrom, besides the end time,
        /// and are passed batchSize as a plain count.
        /// </summary>
        IEnumerable<ZoomGetMeetingsListResponse> GetDetailedMeetingsInBatches(DateTime pollFrom, DateTime filterFrom, DateTime to, ZoomMeetingActivityType meetingType, int batchSize);
        IEnumerable<ZoomGetWebinarsListResponse> GetDetailedWebinarsInBatches(DateTime pollFrom, DateTime filterFrom, DateTime to, ZoomMeetingActivityType meetingType, int batchSize);
        ZoomGetWebinarsListResponse GetWebinars(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, bool detailed);
        ZoomGetZoomRoomsListResponse GetAllZoomRoomsList();
        ZoomGetZoomRoomsListResponse GetZoomRooms(DateTime from, DateTime to, bool detailed);
        ZoomGetUsersListResponse GetUsers(bool detailed);
        ZoomGetGroupsListResponse GetGroups(bool includeGroupMembers);
        ZoomGetAccountReportResponse GetAccountReports(DateTime from, DateTime to);
        ZoomGetMeetingsListResponse GetMeetingsList(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber);
        ZoomGetWebinarsListResponse GetWebinarsList(DateTime from, DateTime to, ZoomMeetingActivityType meetingType, int pageNumber);
        ZoomGetUsersListResponse GetUsersList(int pageNumber);
        ZoomGetCrcPortUsageResponse GetCrcPortUsage(DateTime from, DateTime to);
        /// <summary>
        /// The daily report is asked for by calendar year and month instead of by a date window.
        /// </summary>
        ZoomGetDailyReportResponse GetDailyReport(int year, int month);
        /// <summary>
        /// userId is optional and defaults to null, so a caller may ask for a meeting's QoS without
        /// naming a user.
        /// </summary>
        ZoomGetMeetingQoSResponse GetMeetingQoS(string meetingId, ZoomMeetingActivityType meetingType, string userId = null);
    }
}
