using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RendaLia
{
    /// <summary>
    /// Web, JSON, encoding and input-check helpers shared by the login, store and game-data code.
    /// </summary>
    public static class MIUtils
    {
        /// <summary>Lowercase hex MD5 of the UTF-8 bytes.</summary>
        public static class Md5
        {
            public static string String(string text)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                    StringBuilder sb = new StringBuilder(hash.Length * 2);
                    foreach (byte b in hash)
                        sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }

        /// <summary>Base64 of the UTF-8 bytes.</summary>
        public static class Base64
        {
            public static string Encode(string text)
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
            }

            public static string Decode(string text)
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text ?? string.Empty));
            }
        }

        /// <summary>
        /// The game's reversible encoding: the UTF-8 bytes are XORed with a repeating key, and the
        /// result is written as Base64. Decode undoes it.
        /// </summary>
        public static class crypto
        {
            static readonly byte[] Key = Encoding.ASCII.GetBytes("RendaLia#MiKey");

            static byte[] Xor(byte[] data)
            {
                byte[] result = new byte[data.Length];
                for (int i = 0; i < data.Length; i++)
                    result[i] = (byte)(data[i] ^ Key[i % Key.Length]);
                return result;
            }

            public static string Encode(string text)
            {
                return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }

            public static string Decode(string text)
            {
                return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text ?? string.Empty)));
            }
        }

        /// <summary>Input checks for the account, profile and store forms.</summary>
        public static class Validator
        {
            static bool LengthIn(string s, int min, int max)
            {
                return s != null && s.Length >= min && s.Length <= max;
            }

            public static bool AccountIsValid(string account, int min, int max)
            {
                return LengthIn(account, min, max) && Regex.IsMatch(account, "^[A-Za-z0-9_.]+$");
            }

            public static bool PasswordIsValid(string password, int min, int max)
            {
                return LengthIn(password, min, max) && !Regex.IsMatch(password, "\\s");
            }

            public static bool CaptChaIsValid(string captcha, int min = 4, int max = 10)
            {
                return LengthIn(captcha, min, max) && Regex.IsMatch(captcha, "^[A-Za-z0-9]+$");
            }

            /// <summary>Character names: letters (any script) and digits, no spaces.</summary>
            public static bool CharacterIsValid(string name, int min, int max)
            {
                return LengthIn(name, min, max) && Regex.IsMatch(name, "^[\\p{L}\\p{N}_]+$");
            }

            /// <summary>Full names: letters (any script) separated by single spaces.</summary>
            public static bool NameIsValid(string name)
            {
                return LengthIn(name == null ? null : name.Trim(), 2, 50) && Regex.IsMatch(name.Trim(), "^[\\p{L}]+( [\\p{L}]+)*$");
            }

            /// <summary>Identity card / passport numbers: digits only.</summary>
            public static bool PassportIsValid(string number, int min, int max)
            {
                return LengthIn(number, min, max) && Regex.IsMatch(number, "^[0-9]+$");
            }

            public static bool EmailIsValid(string email)
            {
                return !string.IsNullOrEmpty(email) && email.Length <= 100
                    && Regex.IsMatch(email, "^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2,}$");
            }

            /// <summary>
            /// Returns the number cleaned of spaces, dots and dashes, with a leading +84 written as 0,
            /// or an empty string when it is not min..max digits.
            /// </summary>
            public static string MobileIsValid(string mobile, int min, int max)
            {
                if (string.IsNullOrEmpty(mobile))
                    return string.Empty;
                string clean = Regex.Replace(mobile, "[\\s.\\-()]", string.Empty);
                if (clean.StartsWith("+84"))
                    clean = "0" + clean.Substring(3);
                if (!LengthIn(clean, min, max) || !Regex.IsMatch(clean, "^[0-9]+$"))
                    return string.Empty;
                return clean;
            }
        }

        static string Text(HTTPResponse response)
        {
            if (response == null || !response.IsSuccess || response.Data == null)
                return null;
            return Encoding.UTF8.GetString(response.Data);
        }

        /// <summary>
        /// GETs url and parses the JSON reply into T (properties are set). The callback runs on the
        /// main thread: (true, value) on success, (false, default) on a network or parse error.
        /// </summary>
        public static void DowndLoadUrl<T>(string url, Action<bool, T> callback)
        {
            HTTPRequest request = new HTTPRequest(new Uri(url));
            request.Callback = (originalRequest, response) =>
            {
                T value = default(T);
                bool ok = false;
                try
                {
                    string text = Text(response);
                    if (!string.IsNullOrEmpty(text))
                    {
                        value = text.JsonParse<T>();
                        ok = value != null;
                    }
                }
                catch (Exception ex)
                {
                    Utils.Logger.LogError("DowndLoadUrl", url, ex.Message);
                }
                callback(ok, value);
            };
            request.Send();
        }

        /// <summary>GETs an image; (false, null) when it cannot be fetched or decoded.</summary>
        public static void DowndLoadTexture2D(string url, Action<bool, Texture2D> callback)
        {
            HTTPRequest request = new HTTPRequest(new Uri(url));
            request.Callback = (originalRequest, response) =>
            {
                Texture2D texture = null;
                if (response != null && response.IsSuccess && response.Data != null && response.Data.Length > 0)
                {
                    texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(response.Data))
                        texture = null;
                }
                callback(texture != null, texture);
            };
            request.Send();
        }

        /// <summary>The digits of a version text as one number, e.g. "1.0.3" gives 103.</summary>
        public static int GetInt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            string digits = Regex.Replace(text, "[^0-9]", string.Empty);
            int value;
            return int.TryParse(digits, out value) ? value : 0;
        }

        /// <summary>Unix seconds as local time.</summary>
        public static DateTime GetTime(int unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
        }

        public static string GetTime(int unixSeconds, string format)
        {
            return GetTime(unixSeconds).ToString(format);
        }

        /// <summary>A JSON object {id: row} as a map; an empty or null text gives an empty map.</summary>
        public static Dictionary<int, T> JsonParseToDic<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return new Dictionary<int, T>();
            return JsonConvert.DeserializeObject<Dictionary<int, T>>(json) ?? new Dictionary<int, T>();
        }

        public static T JsonParse<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string JsonGet<T>(this T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static string JsonSerialize(object value)
        {
            return value.JsonGet();
        }

        /// <summary>A server dictionary (from the game server wire) turned into T by field name.</summary>
        public static T DicToObject<T>(object dic)
        {
            return JToken.FromObject(dic).ToObject<T>();
        }

        /// <summary>The reply text when it is well-formed JSON; otherwise null.</summary>
        public static string isJsonValid(this HTTPResponse response)
        {
            string text = Text(response);
            if (string.IsNullOrEmpty(text))
                return null;
            text = text.Trim();
            if (!text.StartsWith("{") && !text.StartsWith("["))
                return null;
            try
            {
                JToken.Parse(text);
                return text;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
