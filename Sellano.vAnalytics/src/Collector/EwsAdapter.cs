/*
 * Reads meeting rooms and calendar meetings from Exchange Web Services and turns them into the
 * app's room and meeting records. Init must run first: it loads the credentials, autodiscover URL,
 * room-list addresses, name encoding and library version from config, then opens the service
 * connection and builds the resource registry. Room lists are expanded one nested level deep,
 * deduplicated by address, and pushed to the app through ServiceWrapper. Query reads one mailbox's
 * calendar. For most appointments it fetches the organizer's own copy to fill in the details, and
 * it records organizers whose calendars fail in the shared FailedMailboxes set so that later
 * appointments skip that lookup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;

using NLog;
using Newtonsoft.Json;
using Microsoft.Exchange.WebServices.Data;

using Sellano.Common;
using Sellano.vAnalytics.RDS;
using Sellano.vAnalytics.Collector.Exchange;

namespace Sellano.vAnalytics.Collector
{
  public class EwsAdapter : AppComponent
  {   
    public EwsAdapter()
    { }

    /// <summary>
    /// Keys looked up in the app config by Init; the values are config key names, not the settings
    /// themselves.
    /// </summary>
    public const string CalendarQueryUrl = "url";
    public const string CalendarQueryUsername = "username";
    public const string CalendarQueryPassword = "password";
    public const string ExchangeVersion = "version";
    public const string ExchgRoomListAddress = "roomlist";

    private ResourceRegistry _resReg;
    private ExchangeService _service;
    /// <summary>
    /// Caps how many appointments one CalendarView in Query may return; Init replaces the default
    /// of 1000 with the "querySize" config value.
    /// </summary>
    private int _querySize = 1000;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private string _username;

    private string _password;

    private Uri _autoDiscoverUrl;

    public Uri AutodiscoverUrl
    {
      get { return _autoDiscoverUrl; }
    }

    public string ServiceUser
    {
      get { return _username; }
    }

    private string _encoding;

    private string _exchgRoomListAddress;
    
    public int FailurePercentThreshold { get; set; } 
    /// <summary>
    /// Lowercased organizer addresses whose calendar lookup threw in MakeupQuery; the caller must
    /// assign it before Query runs, because Query reads it without a null check.
    /// </summary>
    public HashSet<string> FailedMailboxes { get; set; }

    public override void Init(IAppConfig config)
    {
      // Missing credentials stay null; Reconnect then does nothing, and Query's service-account
      // comparison never matches.
      _username = config.GetConfig(CalendarQueryUsername, null);
      _password = config.GetConfig(CalendarQueryPassword, null);
      Logger.Debug("service account username is {0}", _username);

      var autoDiscoverUrl = config.GetConfig(CalendarQueryUrl, null);
      if (!string.IsNullOrEmpty(autoDiscoverUrl))
      {
        _autoDiscoverUrl = new Uri(autoDiscoverUrl, UriKind.Absolute);
      }

      _exchgRoomListAddress = config.GetConfig(ExchgRoomListAddress, "");
      _encoding = config.GetConfig("van.exchg.table.encoding", "utf8_general_ci");

      var exchgVer = config.GetConfig(ExchangeVersion, "Exchange2013");

      try
      {
        // Enum.Parse is case-sensitive, so the name must match an ExchangeVersion member exactly;
        // on failure the error is only logged and AdapterConstant.Version keeps its previous
        // value.
        var exchgVersion = (Microsoft.Exchange.WebServices.Data.ExchangeVersion)Enum.Parse(typeof(Microsoft.Exchange.WebServices.Data.ExchangeVersion), exchgVer);

        AdapterConstant.Version = exchgVersion;
      }
      catch (Exception e)
      {
        Logger.Error("Invalid exchange version: {0} {1}", exchgVer, e.Message);
      }


      try
      {
        // Connection failure is rethrown, so Init aborts before the registry and querySize are set
        // up.
        _service = Service.ConnectToService(UserDataFromConfig.SetUserData(_username, _password, _autoDiscoverUrl, true));
      }
      catch (Exception e)
      {
        Logger.Error("EWS connection failure: unable to connect to Exchange Web Service : {0}", e.Message);
        throw;
      }

      // The registry is created only once, so calling Init again keeps the existing instance and
      // its recorded resources.
      if (_resReg == null)
      {
        _resReg = new ResourceRegistry(); 
        _resReg.Init(config);
      }

      // int.Parse throws on a non-numeric value, which makes Init fail after the service has
      // already connected.
      _querySize = int.Parse(config.GetConfig("querySize", "1000"));
    }

    public void Reconnect()
    {
      // Both credentials must be non-empty; otherwise the existing service object is kept
      // unchanged.
      if (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password))
      {
        _service = Service.ConnectToService(UserDataFromConfig.SetUserData(_username, _password, _autoDiscoverUrl, true));
      }
    }

    public bool IsAbleToGetRoomLists()
    {
      return (_service.GetRoomLists()!= null);
    }

    /// <summary>
    /// Returns null when no room-list address is configured, and otherwise a list that may be
    /// empty. A failure on one list is logged and the remaining lists are still processed.
    /// </summary>
    public List<ExchangeRoom> GetRoomListFromExchange()
    {
      var roomListAddress = _exchgRoomListAddress;
      if (string.IsNullOrEmpty(roomListAddress))
      {
        Logger.Error("No room distribution list found. Please specify an address of the Room Distribution List from Exchange, that need to be polled.");
        return null;
      }

      var exchangeRooms = new List<ExchangeRoom>();
      var uniqueRooms = new List<ExchangeRoom>();
      var nestedLists = new List<EmailAddress>();
      // The setting may hold several comma-separated list addresses; each piece is passed as is,
      // so surrounding spaces are not trimmed.
      var addressesOfExchangeRoomLists = roomListAddress.Split(',');
      List<string> addressesExpanded = new List<string>();
      foreach (var exchangeRoomListAddress in addressesOfExchangeRoomLists)
      {
        try
        {
          Logger.Debug("Get exchange rooms from the room distribution list : {0}", exchangeRoomListAddress);
          var response = _service.ExpandGroup(exchangeRoomListAddress);
          var rooms = response.Members.ToList();
          Logger.Debug("Found '{0}' rooms in the room distribution list : {1}", response.Count, exchangeRoomListAddress);

          var noGroupMembers = new List<EmailAddress>();
          foreach (var room in rooms)
          {
            // A member that is itself a group is expanded once. Groups found inside that nested
            // group are skipped with a warning, so only two levels are ever read.
            if (room.MailboxType == MailboxType.PublicGroup )
            {
              Logger.Debug("Found nested room distribution list as a member : {0}, in the room distribution list: {1}", room, exchangeRoomListAddress);
              var nestedList = _service.ExpandGroup(room.Address);
              var nestedRooms = nestedList.Members.ToList();
              Logger.Debug("Found '{0}' rooms in nested room distribution list : {1}", nestedList.Count, room.Address);

              foreach(var nestedRoom in nestedRooms)
              {
                if (nestedRoom.MailboxType == MailboxType.PublicGroup )
                {
                  Logger.Warn("No further nesting lists are processed. Please add rooms from this nested room list '{0}' to the parent list {1}.", nestedRoom, exchangeRoomListAddress);
                  continue;
                }
                else
                {
                  noGroupMembers.Add(nestedRoom);
                }
              }
            }
            else
            {
              noGroupMembers.Add(room);
            }
          }
          nestedLists.AddRange(noGroupMembers);

          foreach (var room in noGroupMembers)
          {
            exchangeRooms.Add(Translate(room));
          }

          // Recomputed after each list from all rooms gathered so far, keeping the first room per
          // address. For example, lists A and B both containing room r1 give one r1 entry, taken
          // from A. If a later list throws, the result from earlier lists is kept.
          uniqueRooms = exchangeRooms.GroupBy(i => i.EmailAddress).Select(g => g.First()).ToList();
          
        }
        catch (Exception e)
        {
          Logger.Error("Unable to get rooms from the room distribution list {0} : {1}", exchangeRoomListAddress, e.Message);
        }
        addressesExpanded.Add(exchangeRoomListAddress);
      }

      Logger.Debug("Total number of unique rooms found. {0}", uniqueRooms.Count);
      return uniqueRooms;

    }

    public ExchangeRoom[] GetRoomListFromApps()
    {
      // A null answer from the app is turned into an empty array so callers can always enumerate
      // the result.
      var rooms = ServiceWrapper.Instance.GetRooms();

      if (rooms == null)
        return new ExchangeRoom[] { };

      return rooms.Select(ExchangeRoom.Transform).ToArray();
    }

    public void SyncRoomListToApps(IEnumerable<ExchangeRoom> rooms)
    {
      var exchangeRoomsForVAN = rooms.Select(ExchangeRoom.Transform).ToArray();
      ServiceWrapper.Instance.SyncRooms(exchangeRoomsForVAN);
    }
    
    /// <summary>
    /// Reads appointments between start and end, up to _querySize items, from the resource's
    /// calendar. The service account's own calendar is bound directly; any other address is read
    /// through an impersonated connection. The token, when given, must be a boxed CancellationToken
    /// and is checked before each appointment.
    /// </summary>
    public List<Meeting> Query(string resourceId, DateTime start, DateTime end, object token=null)
    {
      CalendarFolder calendarFolder;

      // no impersonation for service account itself.
      if (resourceId == this._username)
        calendarFolder = CalendarFolder.Bind(_service, WellKnownFolderName.Calendar, new PropertySet(BasePropertySet.IdOnly));
      else
      {
        var impService = Impersonate(resourceId);
        Mailbox mailbox = new Mailbox(resourceId);
        calendarFolder = CalendarFolder.Bind(impService, WellKnownFolderName.Calendar, new PropertySet(BasePropertySet.IdOnly));
      }

      var view = new CalendarView(start, end) { MaxItemsReturned = _querySize };
      var meetings = new List<Meeting>();
      var appointments = calendarFolder.FindAppointments(view);
      foreach (var appointment in appointments.Items)
      {
        if(token != null) ((CancellationToken)token).ThrowIfCancellationRequested();  // should eat this exception in the outside.
        try
        {
          // Load fetches the full item, because FindAppointments returns only summary properties.
          appointment.Load();
          var organizer = appointment.Organizer.Address.ToLower();
          // The organizer's copy is looked up only when the organizer is neither the service
          // account nor already in FailedMailboxes; otherwise the room's copy is translated
          // directly. The comparison is case-sensitive against the lowercased organizer address.
          var meeting = (!_username.Equals(organizer) && !FailedMailboxes.Contains(organizer)) ? MakeupQuery(appointment, resourceId) : Translate(appointment, resourceId);
          // Status is set again here from IsCancelled, matching what Translate already assigns.
          meeting.Status = appointment.IsCancelled ? "Cancelled" : "Scheduled";
          meetings.Add(meeting);
          Logger.Trace("Meeting: '{0}' added to the meetings. [Organizer: {1}, ID: {2}]", meeting.Name, meeting.OrganizerId, meeting.Id);
        }
        catch (Exception ex)
        {
          // One bad appointment is logged and skipped, so the returned list can be shorter than
          // the calendar view.
          Logger.Error(ex, "Error at fetching detail for an Appointment: {0}", appointment.ICalUid);
        }
      }

      return meetings;
    }

    /// <summary>
    /// Copies resources, organizer name, subject and both attendee lists from the organizer's copy
    /// onto the room's appointment, then translates it. Resources are appended, while attendee
    /// lists are cleared and replaced. When no organizer copy is found, the room's copy is
    /// translated unchanged.
    /// </summary>
    private Meeting MakeupQuery(Microsoft.Exchange.WebServices.Data.Appointment appointment, string queryResourceId)
    {
      var apt = appointment;
      var organizerAddress = "";
      try 
      {
        organizerAddress = appointment.Organizer.Address.ToLower();
        apt = GetAppointmentFromOrganizer(appointment);
        if (apt == null)
        {
          apt = appointment;
          Logger.Warn("GetAppointmentFromOrganizer() returns null: organizer is {0}", appointment.Organizer.Name);
        }

        if (object.ReferenceEquals(appointment, apt) == false)
        {

          foreach (var resource in apt.Resources)
          {
            appointment.Resources.Add(resource);
          }

          Logger.Debug("Found {0} resources from organizer's calendar event.", apt.Resources.Count);

          appointment.Organizer.Name = apt.Organizer.Name;
          appointment.Subject = apt.Subject;
          Logger.Debug("Found meeting subject {0} from organizer's calendar event.", apt.Subject);

          appointment.RequiredAttendees.Clear();
          foreach (var requiredAttendee in apt.RequiredAttendees)
          {
            appointment.RequiredAttendees.Add(requiredAttendee);
          }

          appointment.OptionalAttendees.Clear();
          foreach (var optionalAttendee in apt.OptionalAttendees)
          {
            appointment.OptionalAttendees.Add(optionalAttendee);
          }
        }
      }
      catch (Exception ex) 
      {
        Logger.Warn(ex, "GetAppointmentFromOrganizer() call failed for an organizer {0}'s calendar {1}. Correct details for a meeting name, organizer name, resources, and attendee's response will not be available.", appointment.Organizer.Name, organizerAddress);
        // The lock guards the set shared by concurrent Query calls. organizerAddress is still
        // empty if reading the organizer address itself threw, so an empty string is added in that
        // case.
        lock (FailedMailboxes)
        {
          FailedMailboxes.Add(organizerAddress);
        }
      }

      var meeting = Translate(appointment, queryResourceId);
      Logger.Trace("Appointment '{0}' translated to meeting.  [Organizer: {1}, ID: {2}]", meeting.Name, meeting.Organizer, meeting.Id);

      return meeting;
    }

    /// <summary>
    /// Binds an item by its ID on the service account's connection and returns it fully loaded
    /// through the out parameter.
    /// </summary>
    private void GetAppointment(string eventId, out Appointment originalAppt)
    {
      var appointment = Appointment.Bind(_service, new ItemId(eventId));
      appointment.Load();
      originalAppt = appointment;
    }

    /// <summary>
    /// Finds the organizer's copy of a meeting by matching a binary meeting property read from the
    /// room's copy. The search runs in the organizer's calendar through impersonation and reads at
    /// most one item. Returns null when nothing matches; other failures propagate to MakeupQuery.
    /// </summary>
    private Appointment GetAppointmentFromOrganizer(Appointment apt)
    {
      var organizer = apt.Organizer.Address.ToLower();
      var impService = this.Impersonate(organizer);

      ExtendedPropertyDefinition prGlobalObjId = new ExtendedPropertyDefinition
        (DefaultExtendedPropertySet.Meeting, 0x0023, MapiPropertyType.Binary);

      var propertySet = new PropertySet(BasePropertySet.IdOnly);
      propertySet.Add(prGlobalObjId);
      apt.Load(propertySet);
      object globalObjectId = null;
      apt.TryGetProperty(prGlobalObjId, out globalObjectId);

      // The calendar is bound by folder owner, so the impersonated connection must have access to
      // that organizer's mailbox.
      CalendarFolder calendarFolder = CalendarFolder.Bind(impService, new FolderId(WellKnownFolderName.Calendar, organizer));

      // A binary property is compared through its Base64 form. If the room's copy lacks the
      // property, globalObjectId stays null and this call throws, which marks the organizer as
      // failed.
      var globalObjectIdFilter = new SearchFilter.IsEqualTo(prGlobalObjId, Convert.ToBase64String((Byte[])globalObjectId));
      ItemView itemView = new ItemView(1);

      var findResult = calendarFolder.FindItems(globalObjectIdFilter, itemView);
      if (findResult.Items.Count == 0)
      {
        Logger.Warn("Result returned 0 appointments from organizer '{0}'s calendar.", organizer);
        return null;
      }

      var appointment = findResult.Items[0] as Appointment;
      appointment.Load();
      Logger.Debug("Retrieved an appointment '{0}' from organizer '{1}'s calendar.", appointment.Subject, appointment.Organizer.Address.ToLower());
      return appointment;
    }

    /// <summary>
    /// Opens a fresh service connection for each call, acting as the given SMTP address; nothing is
    /// cached between calls.
    /// </summary>
    private ExchangeService Impersonate(string organizer)
    {
      string smtpAddress = organizer;
      var impUser = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
      Logger.Trace("impersonate as {0}", organizer);
      var impService = Service.ConnectToServiceWithImpersonation(UserDataFromConfig.SetUserData(_username, _password, _autoDiscoverUrl,false), smtpAddress);
      return impService;
    }
    
    /// <summary>
    /// Builds a Meeting from an appointment. Each required attendee, optional attendee and resource
    /// becomes an Attendee and adds its lowercased address to Participants. Any response other than
    /// Accept, such as Tentative or NoResponseReceived, sets Declined to true.
    /// </summary>
    private Meeting Translate(Appointment entry, string queryResourceId)
    {
      var meeting = new Meeting
      {
        Id = entry.ICalUid,
        RoomId = queryResourceId,
        Name = entry.Subject ?? "",
        Description = (entry.Body != null) ? entry.Body.Text : null,
        Status = entry.IsCancelled ? "Cancelled" : "Scheduled",
        ModifiedTime = entry.LastModifiedTime,
        Start = entry.Start,
        End = entry.End,
        Attendees = new List<Attendee>(),
        RecurrenceId = entry.ICalRecurrenceId + "",
        Recurring = entry.IsRecurring,
        IsDeleted = entry.IsCancelled,
        Organizer = entry.Organizer.Name,
        OrganizerId = entry.Organizer.Address.ToLower(),
        Data = entry
      };

      foreach (var requiredAttendee in entry.RequiredAttendees)
      {
        meeting.Participants.Add(requiredAttendee.Address.ToLower());

        if (requiredAttendee.ResponseType.ToString().Equals("Accept"))
        {
          meeting.Attendees.Add(new Attendee
          {
            Name = requiredAttendee.Name,
            Address = requiredAttendee.Address,
            IsResource = _resReg.IsResource(requiredAttendee.Address.ToLower()),
            Declined = false
          });
        }
        else
        {
          Logger.Trace("Required Attendee {0}'s response is {1}. Mark Declined flag as True.", requiredAttendee.Address, requiredAttendee.ResponseType);
          meeting.Attendees.Add(new Attendee
          {
            Name = requiredAttendee.Name,
            Address = requiredAttendee.Address,
            IsResource = _resReg.IsResource(requiredAttendee.Address.ToLower()),
            Declined = true
          });
        }
      }

      foreach (var optionalAttendee in entry.OptionalAttendees)
      {
        meeting.Participants.Add(optionalAttendee.Address.ToLower());

        if (optionalAttendee.ResponseType.ToString().Equals("Accept"))
        {
          meeting.Attendees.Add(new Attendee
          {
            Name = optionalAttendee.Name,
            Address = optionalAttendee.Address,
            IsResource = _resReg.IsResource(optionalAttendee.Address.ToLower()),
            Declined = false
          });
        }
        else
        {
          Logger.Trace("Optional Attendee {0}'s response is {1}. Mark Declined flag as True.", optionalAttendee.Address, optionalAttendee.ResponseType);
          meeting.Attendees.Add(new Attendee
          {
            Name = optionalAttendee.Name,
            Address = optionalAttendee.Address,
            IsResource = _resReg.IsResource(optionalAttendee.Address.ToLower()),
            Declined = true
          });
        }
      }

      foreach (var resource in entry.Resources)
      {
        meeting.Participants.Add(resource.Address.ToLower());

        if (resource.ResponseType.ToString().Equals("Accept"))
        {
          var attendee = new Attendee
          {
            Name = resource.Name,
            Address = resource.Address,
            IsResource = true,
            Declined = false
          };
          meeting.Attendees.Add(attendee);
        }
        else
        {
          Logger.Trace("Resource {0}'s response is {1}. Mark Declined flag as True", resource.Address, resource.ResponseType);
          var attendee = new Attendee
          {
            Name = resource.Name,
            Address = resource.Address,
            IsResource = true,
            Declined = true
          };
          meeting.Attendees.Add(attendee);
        }

        // Each resource address is recorded in the same registry that IsResource is asked about
        // for attendees.
        _resReg.SetResource(resource.Address.ToLower());
      }

      var roomFound = false;
      // The room-name match against Location only affects logging; it does not change the returned
      // meeting.
      foreach (var matchAttendee in meeting.Attendees)
      {
        if (entry.Location != null)
        {
          if (entry.Location.Contains(matchAttendee.Name))
          {
            roomFound = true;
          }
        }
        else
        {
          Logger.Trace("Location of the meeting is null.");
        }
      }

      if (!roomFound)
      { //room name in location does not match with attendees
        Logger.Trace("Resource or location for a meeting '{0}' [Organizer: {1}, Location: {2}, Start Time: {3}] does not match with any attendee.", meeting.Name, meeting.Organizer, entry.Location, entry.Start);
      }


      var organizerFound = false;
      foreach (var matchAttendee in meeting.Attendees)
      {
        // Case-sensitive comparison of the original address strings. When no attendee matches, the
        // organizer is appended as a non-declined, non-resource attendee. For example, an
        // organizer a@x listed with no attendees yields one attendee, a@x.
        if (matchAttendee.Address.Equals(entry.Organizer.Address))
        {
          organizerFound = true;
        }
      }

      if (!organizerFound)
      {
        meeting.Participants.Add(entry.Organizer.Address.ToLower());
        var organizer = new Attendee
        {
          Name = entry.Organizer.Name,
          Address = entry.Organizer.Address,
          IsResource = false,
          Declined = false
        };
        meeting.Attendees.Add(organizer);
      }

      return meeting;
    }

    /// <summary>
    /// Converts a distribution-list member to an ExchangeRoom. The mailbox and routing types go
    /// into a JSON MiscData string, and the display name is adjusted for the configured room table
    /// encoding.
    /// </summary>
    private ExchangeRoom Translate(EmailAddress roomAddress)
    {
      var miscData = new Dictionary<string, string>();
      miscData.Add("MailboxType", roomAddress.MailboxType.ToString());
      miscData.Add("RoutingType", roomAddress.RoutingType);

      var name = roomAddress.Name;
      Logger.Trace("Encoding for van_room table : {0}", _encoding);
      
      var newName = string.Empty;
      // Round-tripping through UTF-8 leaves a well-formed name unchanged.
      if (_encoding.Equals("utf8_general_ci"))
      {
        var utf8Bytes = Encoding.UTF8.GetBytes(name);
        newName = Encoding.UTF8.GetString(utf8Bytes);
      }
      else if (_encoding.Equals("latin1_swedish_ci"))
      {
        if (System.Text.RegularExpressions.Regex.IsMatch(name, @"\p{IsCyrillic}"))
        {
          Logger.Trace("Found cyrillic character in a room name : {0}", name);
          name = string.Format(new CultureInfo("ru-RU"), "{0:C}", name);
          // The name is encoded with code page 1251 and those bytes are read back as Windows-1252
          // text before the final conversion.
          var utf8Cyr = Encoding.GetEncoding("Windows-1252").GetString(Encoding.GetEncoding(1251).GetBytes(name));
          newName = StringUtil.UTF8ToLatin(utf8Cyr, "Windows-1252");
        }
        else
        {
          var utf8Bytes = Encoding.UTF8.GetBytes(name);
          newName = Encoding.UTF8.GetString(utf8Bytes);
        }
      }

      // An encoding setting other than the two handled values leaves newName empty, so the
      // original name is used.
      if(string.IsNullOrEmpty(newName))
      {
        newName = name;
      }
      else
      {
        Logger.Trace("Converted room name from '{0}' to '{1}'", name, newName);
      }

      var exchangeRoom = new ExchangeRoom()
      {
        Name = newName,
        EmailAddress = roomAddress.Address,
        MiscData = EwsAdapter.ToJson(miscData)
      };
      return exchangeRoom;
    }

    /// <summary>
    /// Serializes with Json.NET into an in-memory string writer and returns the text.
    /// </summary>
    private static string ToJson(object obj)
    {
      var stringWriter = new System.IO.StringWriter();
      new JsonSerializer {NullValueHandling = NullValueHandling.Ignore}.Serialize(stringWriter, obj);
      return stringWriter.ToString();
    }
  }
}
