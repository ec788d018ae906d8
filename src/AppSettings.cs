/*
 * Holds user options as plain properties; a new instance has empty strings, phone-only saving off
 * and each interval pair set to 1 and 5.
 */
using Newtonsoft.Json;

namespace Obsalin
{
    public class AppSettings
    {
        public string PhoneFormat { get; set; }
        public string FilterPhoneInitial { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsSaveOnlyHasPhone { get; set; }
        /// <summary>
        /// Each Min/Max pair bounds one interval; nothing here keeps Min at or below Max.
        /// </summary>
        public int IntervalListMin { get; set; }  = 1;
        public int IntervalListMax { get; set; } = 5;
        public int IntervalNextPageMin { get; set; } = 1;
        public int IntervalNextPageMax { get; set; } = 5;
        public int IntervalDetailMin { get; set; } = 1;
        public int IntervalDetailMax { get; set; } = 5;
        public string FilterUrls { get; set; }

        /// <summary>
        /// Empty strings instead of null let callers use a new instance's text without null checks.
        /// </summary>
        public AppSettings()
        {
            Username = "";
            Password = "";
            PhoneFormat = "";
            FilterPhoneInitial = "";
            IsSaveOnlyHasPhone = false;
            FilterUrls = "";
        }
    }
}
