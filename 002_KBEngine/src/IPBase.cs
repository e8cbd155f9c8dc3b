/*
 * Converts between dotted IPv4 text and addresses made of a colon-separated prefix plus the last
 * 32 bits, written as two four-digit hex groups. SetBase stores that prefix and the four bytes,
 * and RealIP and RealIPFromBase build new addresses from this shared state. ai_fam reports which
 * family applies. SetBase must run first, either through the string constructor or directly.
 */
namespace KBEngine
{
    public class IPBase
    {
        public IPBase(string IP)
        {
            SetBase(IP);
        }


        /// <summary>
        /// Base64 stays null and Ip64 empty, so RealIP returns its input unchanged and
        /// RealIPFromBase returns empty until SetBase runs.
        /// </summary>
        public IPBase()
        {
            Ip64 = string.Empty;
        }

        /// <summary>
        /// ip40 to ip43 hold the four bytes of the address given to SetBase, from the last two hex
        /// groups or from the four decimal octets.
        /// </summary>
        public int ip40
        {
            get;
            set;
        }
        public int ip41
        {
            get;
            set;
        }
        public int ip42
        {
            get;
            set;
        }
        public int ip43
        {
            get;
            set;
        }

        public string Ip64
        {
            get;
            set;
        }

        /// <summary>
        /// This prefix is empty for IPv4 input. Its emptiness selects pass-through in RealIP and
        /// the family in ai_fam.
        /// </summary>
        public string Base64
        {
            get;
            set;
        }

        public void SetBase(string IP)
        {
            Ip64 = IP;
            if (IP.Contains(":"))
            {
                // Drops the trailing nine characters "hhhh:hhhh" and keeps the final colon, so
                // "64:ff9b::c0a8:0101" gives "64:ff9b::".
                Base64 = IP.Remove(IP.Length - 9);
                string[] ips = IP.Split(new char[] { ':' });
                var highGroup = ips[ips.Length - 2];
                var lowGroup = ips[ips.Length - 1];
                // Each of the last two groups needs at least four hex digits. "c0a8" yields 192
                // and 168.
                ip40 = int.Parse(highGroup.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                ip41 = int.Parse(highGroup.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                ip42 = int.Parse(lowGroup.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                ip43 = int.Parse(lowGroup.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                Base64 = string.Empty;
                var ips = IP.Split(new char[] { '.' });
                ip40 = int.Parse(ips[0]);
                ip41 = int.Parse(ips[1]);
                ip42 = int.Parse(ips[2]);
                ip43 = int.Parse(ips[3]);
            }
            Dbg.DEBUG_MSG("set Base" + string.Format("Base64:{0}, IP:{1}, ip40:{2}, ip41:{3}, ip42:{4}, ip43:{5}",
                Base64, IP, ip40, ip41, ip42, ip43));
        }

        public string RealIP(string inputIP)
        {
            Dbg.DEBUG_MSG("RealIP: " + string.Format("inputIP:{0}", inputIP));
            // Returns the input unchanged when no prefix is known or the input already contains a
            // colon.
            if (string.IsNullOrEmpty(Base64) || inputIP.Contains(":") || string.IsNullOrEmpty(Ip64))
            {
                return inputIP;
            }
            var ips = inputIP.Split(new char[] { '.' });
            var octet0 = int.Parse(ips[0]);
            var octet1 = int.Parse(ips[1]);
            var octet2 = int.Parse(ips[2]);
            var octet3 = int.Parse(ips[3]);
            var ipout = Base64 + string.Format("{0:X2}{1:X2}:{2:X2}{3:X2}",octet0,octet1,octet2,octet3);
            Dbg.DEBUG_MSG("RealIP: " + string.Format("ipout:{0}", ipout));
            return ipout;
        }

        public string RealIPFromBase(string inputSubIP)
        {
            if (string.IsNullOrEmpty(Base64) || string.IsNullOrEmpty(Ip64))
            {
                return string.Empty;
            }
            var ips = inputSubIP.Split(new char[] { '.' });
            var octet0 = int.Parse(ips[0]);
            var octet1 = int.Parse(ips[1]);
            var octet2 = int.Parse(ips[2]);
            var octet3 = int.Parse(ips[3]);

            return Base64 + string.Format("{0:X2}{1:X2}:{2:X2}{3:X2}", ip40 + octet0, ip41 + octet1, ip42 + octet2, ip43 + octet3);
        }

        public int ai_fam
        {
            get
            {
                // An empty prefix means a plain IPv4 base.
                if (string.IsNullOrEmpty(Base64))
                {
                    return (int)System.Net.Sockets.AddressFamily.InterNetwork;
                }

                return 30;
            }
        }
    }
}
