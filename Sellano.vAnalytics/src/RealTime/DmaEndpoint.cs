/*
 * Models a registered endpoint's aliases and state and derives its presence from them. Status is
 * InCall when the call count is positive; otherwise it depends on the registration state.
 * MarkEnpointsInCall sets the call count of available endpoints whose alias forms appear in a list
 * of aliases in call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellano.vAnalytics.RealTime.Presence;

namespace Sellano.vAnalytics.RealTime
{
    public class DmaEndpoint
    {
        public string Id { get; set; }

        public string Alias { get; set; }

        public string IpAddress { get; set; }

        public string Registrar { get; set; }

        private string ReplaceSuffix(string value, string separator, string newsuffix)
        {
            // Replaces everything after the first separator while keeping the separator: Alias
            // "a@b" with IpAddress "x" gives "a@x". A value without the separator comes back
            // unchanged.
            if (string.IsNullOrWhiteSpace(value) || value.IndexOf(separator, StringComparison.InvariantCultureIgnoreCase) < 0) return value;
            var index = value.IndexOf(separator, StringComparison.InvariantCultureIgnoreCase);
            return value.Substring(0, index + 1) + newsuffix;
        }

        public string AliasIp
        {
            get { return ReplaceSuffix(Alias, "@", IpAddress); }
        }

        public string AliasRegistrar
        {
            get { return ReplaceSuffix(Alias, "@", Registrar); }
        }

        public int ActiveCallCount { get; set; }

        public string RegistrationState { get; set; }

        public PresenceStatus Status
        {
            get
            {
                if (ActiveCallCount > 0)
                    return PresenceStatus.InCall;

                // Upper-casing makes the match case-insensitive, so "active" also counts as
                // available.
                if (RegistrationState.ToUpper().Equals("ACTIVE"))
                    return PresenceStatus.Available;
                
                return PresenceStatus.NotAvailable;
            }
        }


        public static void MarkEnpointsInCall(List<DmaEndpoint> endpointsList, List<string> aliasesInCall)
        {
            if (aliasesInCall == null || endpointsList == null || !aliasesInCall.Any() || !endpointsList.Any())
            {
                return;
            }

            // Only available endpoints are checked, so endpoints already in a call or not
            // registered keep their status.
            var availableEndpoints = endpointsList.Where(x => x.Status == PresenceStatus.Available);

            foreach (var ep in availableEndpoints)
            {
                // Contains matches exactly and case-sensitively, so list entries must already be
                // upper-case with everything up to the first colon removed. The raw IP address is
                // compared as it is.
                var sanitizedAlias = ep.Alias.RemovePrefix(":").ToUpper();
                var sanitizedAliasIp = ep.AliasIp.RemovePrefix(":").ToUpper();
                var sanitizedAliasRegistrar = ep.AliasRegistrar.RemovePrefix(":").ToUpper();
               
                if (aliasesInCall.Contains(sanitizedAlias) ||
                    aliasesInCall.Contains(sanitizedAliasIp) ||
                    aliasesInCall.Contains(sanitizedAliasRegistrar) ||
                    aliasesInCall.Contains(ep.IpAddress))
                {
                    // A count of 1 is enough to make Status report InCall.
                    ep.ActiveCallCount = 1;
                }
            }
        }
    }
}
