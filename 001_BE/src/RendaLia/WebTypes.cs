using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RendaLia
{
    /// <summary>The device and build facts sent with the first-run report and the game-server login.</summary>
    public class GameInfo
    {
        public string deviceUniqueIdentifier { get; set; }
        public string operatingSystem { get; set; }
        public string platform { get; set; }
        public string version { get; set; }
        public int CPID { get; set; }

        public GameInfo()
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            // Google sign-in uses the first 10 characters as a password, so a short id is widened.
            if (string.IsNullOrEmpty(deviceId) || deviceId.Length < 10)
                deviceId = MIUtils.Md5.String(deviceId + Environment.MachineName);
            deviceUniqueIdentifier = deviceId;
            operatingSystem = SystemInfo.operatingSystem;
            platform = RendaLiaSrv.Getplatform();
            version = Application.version;
            CPID = LocalConfig.Ins.realCPID;
        }

        /// <summary>The JSON request body.</summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>UTF-8 of the JSON, as sent with the game-server login.</summary>
        public static byte[] GetInfo()
        {
            GameInfo info = ClientApp.Misrv != null && ClientApp.Misrv.gameInfo != null ? ClientApp.Misrv.gameInfo : new GameInfo();
            return Encoding.UTF8.GetBytes(info.ToString());
        }
    }

    /// <summary>Reads any JSON value into a string: a string as is, anything else as its JSON text.</summary>
    internal class JsonTextConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(string); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value);
        }
    }

    /// <summary>A web-service reply: Code 1 is success; Data is the payload as JSON text.</summary>
    public class OutputResult
    {
        public int Code { get; set; }
        public string Desc { get; set; }
        [JsonConverter(typeof(JsonTextConverter))]
        public string Data { get; set; }

        public long GetDataLong
        {
            get
            {
                long value;
                return long.TryParse(Data, out value) ? value : 0;
            }
        }

        public T GetData<T>()
        {
            return string.IsNullOrEmpty(Data) ? Activator.CreateInstance<T>() : Data.JsonParse<T>();
        }
    }

    /// <summary>
    /// The result of a web login. The game server is then logged in to with the account id as
    /// the name and the web token as the password.
    /// </summary>
    public class MiToken
    {
        public int errorCode;
        public long id;
        public string token;
        public short AccountType;

        public string AccountName { get { return id.ToString(); } }
        public string Password { get { return token; } }
    }

    /// <summary>The account fields sent to and returned by the account service (unset ones are left out).</summary>
    public class DBUsersInput
    {
        public long accountId { get; set; }
        public string SocialId { get; set; }
        public string AccountName { get; set; }
        public short AccountType { get; set; }
        public string Password { get; set; }
        public string oldPass { get; set; }
        public string PhoneKeyMd5 { get; set; }
        public string platform { get; set; }
        public int CPID { get; set; }
        public string captCha { get; set; }
        public string operatingSystem { get; set; }
        public string token { get; set; }
        public string FullName { get; set; }
        public string CMND { get; set; }
        public string Email { get; set; }
        public string Tel { get; set; }
        public short OTPType { get; set; }
        public string CreateDate { get; set; }
        /// <summary>Features this account may use (see DBUsers.isAllow).</summary>
        public List<string> Permits { get; set; }

        public string GetJson()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }

    /// <summary>The logged-in account's profile.</summary>
    public class DBUsers
    {
        public long accountId;
        public string AccountName;
        public short AccountType;
        public string FullName;
        public string CMND;
        public string Email;
        public string Tel;
        public short OTPType;
        public int CPID;
        public string CreateDate;
        List<string> permits;

        public DBUsers(DBUsersInput input)
        {
            accountId = input.accountId;
            AccountName = input.AccountName;
            AccountType = input.AccountType;
            FullName = input.FullName;
            CMND = input.CMND;
            Email = input.Email;
            Tel = input.Tel;
            OTPType = input.OTPType;
            // LocalConfig.CPID drops the last two (platform) digits of this value.
            CPID = input.CPID > 99 ? input.CPID : LocalConfig.Ins.realCPID * 100;
            CreateDate = input.CreateDate;
            permits = input.Permits ?? new List<string>();
        }

        public bool isAllow(string permit)
        {
            return permits.Contains(permit);
        }
    }

    /// <summary>A billing call: the api, the order it pays, and the api's own data.</summary>
    public class BillingInput
    {
        public string api;
        public string orderID;
        public string shortOrderID;
        public int timeout;
        public long accountId;
        public string clientOrderId;
        public object data;

        public BillingInput(string api, string orderID, string shortOrderID, int timeout, object data)
        {
            this.api = api;
            this.orderID = orderID;
            this.shortOrderID = shortOrderID;
            this.timeout = timeout;
            this.data = data;
            accountId = ClientApp.Misrv != null && ClientApp.Misrv.user != null ? ClientApp.Misrv.user.accountId : 0;
            clientOrderId = Guid.NewGuid().ToString("N");
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
