/*
 * Describes one version rule for a named component: a code, a name, a comparison type, a registry
 * key or file reference, a target version and a URL. Rules travel as a single "^"-separated
 * string, which ToString writes and Parse reads back. MeetsRule compares a version string that the
 * caller has found against Version, using the chosen comparison. ErrorString builds the message
 * shown when a rule fails.
 */
using System;
using System.Linq;

namespace Zenlefen.Patcher.Data
{
    public class DriverEnforce
    {
        public string Code;
        public string Name;
        /// <summary>
        /// Chooses how MeetsRule reads its comparison result: GreaterOrEqual passes at or above
        /// Version, Equal passes only on a tie, and NotEqual passes on anything but a tie.
        /// </summary>
        public enum TYPE
        {
            GreaterOrEqual,
            Equal,
            NotEqual
        };
        public TYPE Type;
        public string RegistryOrFile;
        public string Version;
        public string URL;
        public const string SEPARATOR = "^";
        /// <summary>
        /// Fields are written in the fixed order that Parse reads them, and Type is written as its
        /// enum name. A "^" inside any field would shift every later field when the string is
        /// parsed back.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.Append(Code);
            b.Append(SEPARATOR);
            b.Append(Name);
            b.Append(SEPARATOR);
            b.Append(Type);
            b.Append(SEPARATOR);
            b.Append(RegistryOrFile);
            b.Append(SEPARATOR);
            b.Append(Version);
            b.Append(SEPARATOR);
            b.Append(URL);
            return b.ToString();
        }

        public string ErrorString
        {
            get
            {
                // Equal falls through to this default wording.
                string relation = "Your version does not match v";
                if (Type == TYPE.GreaterOrEqual)
                {
                    relation = "Your version is not at least v";
                }
                else
                {
                    if (Type == TYPE.NotEqual)
                    {
                        relation = "Your version is the known bad number v";
                    }
                }
                return string.Format("The system has found a potential version problem with {0}.\r\n{1} {2}.\r\nPlease see the following URL for updated versions {3}", Name, relation, Version, URL);
            }
        }

        /// <summary>
        /// The string needs at least six fields or indexing throws, and any extra fields are
        /// ignored. An unknown Type name makes Enum.Parse throw, and Product.DriverRules catches
        /// that and skips the entry.
        /// </summary>
        public static DriverEnforce Parse(string s)
        {
            string[] arr = s.Split(SEPARATOR[0]);
            DriverEnforce rv = new DriverEnforce();
            rv.Code = arr[0];
            rv.Name = arr[1];
            rv.Type = (TYPE)Enum.Parse(typeof(DriverEnforce.TYPE), arr[2]);
            rv.RegistryOrFile = arr[3];
            rv.Version = arr[4];
            rv.URL = arr[5];
            return rv;
        }

        public bool MeetsRule(string actualVersion)
        {
            if (actualVersion == null)
            {
                return false;
            }

            // determine if actualVersion is less than, equal to, or greater than "this"
            int cmpResult;
            // Exact string equality skips all parsing, so "1.0" and "1.00" only tie through the
            // field-by-field numeric compare below.
            if (actualVersion == this.Version)
            {
                cmpResult = 0;
            }
            else
            {
                // Dotted versions and plain numbers compare field by field, numerically where both
                // sides parse as int, otherwise by string compare of that field.
                if (actualVersion.Contains(".") || actualVersion.All(char.IsDigit))
                {
                    // looks like a numeric version, record everything to the left of any space
                    string v1 = actualVersion;
                    if (v1.Contains(" "))
                    {
                        v1 = v1.Substring(0, v1.IndexOf(" "));
                    }
                    // Example with Version "4.10" and actual "4.9.0 beta": the text after the
                    // space is dropped, the first fields 4 and 4 tie, then 9 is below 10
                    // numerically, so the result is -1 and GreaterOrEqual fails. With actual
                    // "4.10.1", the shared fields tie and the extra non-zero 1 makes the result 1.
                    string[] up = v1.Split('.');
                    string[] down = this.Version.Split('.');
                    cmpResult = 0;

                    int i = 0;
                    for (; i < Math.Min(up.Length, down.Length); i++)
                    {
                        int u, d;
                        // Parsing as int makes "10" rank above "9". When either side of the field
                        // is not a number, a string compare of that field is used instead.
                        if (int.TryParse(up[i], out u) && int.TryParse(down[i], out d))
                        {
                            cmpResult = u.CompareTo(d);
                        }
                        else
                        {
                            cmpResult = up[i].CompareTo(down[i]);
                        }
                        if (cmpResult != 0)
                        {
                            break; // indices prior to this are the same; this one is the first difference
                        }
                    }

                    // Reached with a zero result only after all shared fields tie, so i equals the
                    // shorter length here. Trailing zero fields count as equal, so "2.0.0" matches
                    // "2".
                    if (cmpResult == 0 && up.Length > down.Length)
                    {
                        // actualVersion has additional fields; take any non-zero number to mean it is further along
                        for (; i < up.Length; i++)
                        {
                            int u;
                            if (int.TryParse(up[i], out u) && u != 0)
                            {
                                cmpResult = 1;
                            }
                        }
                    }
                    else if (cmpResult == 0 && down.Length > up.Length)
                    {
                        //  take any non-zero number to mean the target is further along
                        for (; i < down.Length; i++)
                        {
                            int d;
                            if (int.TryParse(down[i], out d) && d != 0)
                            {
                                cmpResult = -1;
                            }
                        }
                    }
                }
                else
                {
                    // could not parse; presume ASCII or UNICODE
                    cmpResult = actualVersion.CompareTo(this.Version);
                }
            }

            // decode comparison type
            if (Type == TYPE.Equal && cmpResult == 0)
                return true;
            else if (Type == TYPE.NotEqual && cmpResult != 0)
                return true;
            else if (Type == TYPE.GreaterOrEqual && cmpResult >= 0)
                return true;
            else
                return false;
        }
    }
}
