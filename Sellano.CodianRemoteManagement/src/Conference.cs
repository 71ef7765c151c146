/*
 * Holds a conference's name and numeric identifier as plain strings, with the constant
 * FilterActive kept alongside.
 */
using System;

namespace Sellano.CodianRemoteManagement
{
    public class Conference
    {
        public const String FilterActive = "active";

        public string Name { get; set; }
        public string NumericId { get; set; }

        public Conference()
            : this("")
        {
        }

        public Conference(String name)
        {
            Name = name;
        }
    }
}
