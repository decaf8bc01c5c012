/*
 * Holds one status message for five seconds: Publish stores the text and a deadline, and GetInfo
 * returns it until that deadline passes, then an empty string.
 */
using System;

namespace DMX2
{
    public static class Info
    {

        static DateTime expiration = DateTime.MinValue;
        static string lastinfo = string.Empty;

        public static void Publish(string info)
        {
            expiration = DateTime.Now.AddSeconds(5);
            lastinfo = info;
        }

        public static string GetInfo()
        {
            if (DateTime.Now < expiration)
            {
                return lastinfo;
            }
            else
            {
                return String.Empty;
            }
        }

    }

}
