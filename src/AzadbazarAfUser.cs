/*
 * Wraps a single AzadbazarAfUserData value in a settable Data property, with its backing field
 * hidden from debugger variable windows.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Resources;


namespace Obsalin
{
    public class AzadbazarAfUser
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AzadbazarAfUserData data;

        public AzadbazarAfUserData Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }
    }
}
