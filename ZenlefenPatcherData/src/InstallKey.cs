using System;
using System.Net;

namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// Unlock keys required to install the software. Keys are 25 alphanumeric characters,
    /// case insensitive, and may be entered with hyphens, spaces or periods as separators.
    /// </summary>
    [Serializable]
    public class InstallKey
    {
        public int InstallKeyID;

        // 25 character alphanumeric key
        public string KeyText;  

        public int ProductID;

        /// <summary>
        /// Used for account restricted keys
        /// </summary>
        public int AccountID; // account number;

        public DateTime GivenOutDate;
        public DateTime UsedDate;
        public IPAddress UsedIP;
        public DateTime GameActiveDate;

        public bool Deactivated;
        public DateTime DeactivatedDate;

        /// <summary>
        /// Removes hyphens, spaces and periods, upper-cases the key, and requires 25 characters to be left
        /// </summary>
        public static string ValidateAndRemoveSeparators(string rawKey)
        {
            string toReturn = "";

            // Only these three separators are removed, and any other character stays and counts
            // toward the 25. A null rawKey throws here.
            toReturn = rawKey.Replace("-", "").Replace(" ","").Replace(".","");
            toReturn = toReturn.ToUpper();

            // Only the length is checked here.
            if (toReturn.Length != 25)
                throw new System.IO.InvalidDataException("Key must be 25 characters long");

            return toReturn;
        }

        /// <summary>
        /// Create a random key string with no more than 3 letters in a row
        /// </summary>
        public static string MakeKey(System.Random r)
        {
            // This counts consecutive letters and resets on each digit.
            int numCount = 0;
            string sI = "";
            for (int i = 0; i < 25; i++)
            {
                int num;
                if (numCount >= 3)       // after 3 letters in a row force a digit
                {
                    num = r.Next(10);
                }
                else
                {
                    // Values 0-9 become digits and 10-35 become the letters A-Z.
                    num = r.Next(36);
                }

                if (num < 10)  // numbers
                {
                    numCount = 0;
                    // 48 is '0', so num 7 gives '7'.
                    sI = sI + (char)(0+48 + num);
                }
                else      // letters
                {
                    numCount += 1;
                    // 65 is 'A', so num 10 gives 'A' and 35 gives 'Z'.
                    sI = sI + (char)(65 +num-10);
                }
         }
            return sI;
        }
    }
}
