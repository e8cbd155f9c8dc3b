/*
 * Turns a configured server address (an IP literal, a host name or a URL) into a concrete IP and
 * address family, and wraps the result in a TCPSocket that can open a TCP connection. VerifyUrl,
 * VerifyIP and VerifySubIP are the entry points. They consult the static ipMaps cache, then the
 * shared ipBase mapping, and otherwise fall back to CheckRealIP, which resolves through DNS and
 * probes candidates with a connect when several come back. CheckRealIP writes what it finds into
 * ipMaps, so later lookups of the same host skip resolution. Entries with ai_family 30 are handled
 * as IPv6: they get square brackets and InterNetworkV6 sockets.
 */
namespace KBEngine {
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

  
  /// <summary>
  /// Resolved address. szIp holds the IP text. ai_family is 0 when unset, the integer value of
  /// AddressFamily.InterNetwork for IPv4, or 30 for IPv6, as getFromDNS and CheckRealIP set it.
  /// </summary>
  public struct IpInfo
  {
    public string szIp;
    public int ai_family;
  }

  
  public class TCPSocket {

    public static Dictionary<string, string> domainMaps;
    /// <summary>
    /// Shared base mapping, created once by SetIPBase and consulted before DNS resolution in the
    /// Verify methods.
    /// </summary>
    public static IPBase ipBase;
    /// <summary>
    /// Cache of resolved results keyed by host or IP with square brackets removed. It is filled
    /// only by CheckRealIP through AddMap, and VerifyIP and VerifyUrl read it before any base
    /// lookup or resolution.
    /// </summary>
    private static Dictionary<string, IpInfo> ipMaps = new Dictionary<string, IpInfo>();

    public TCPSocket ()
    {

    }
    public TCPSocket (string Host, int port, string realUrl, string PathAndQuery, IpInfo ipifo)
    {
      this.Host = Host;
      this.Port = port;
      this.realUrl = realUrl;
      this.PathAndQuery = PathAndQuery;
      this.ipifo = ipifo;
    }
    private string _host;
    public string Host {
      get {
        string hostFormat = _host;
        // IPv6 hosts come back in square brackets, so ::1 becomes [::1]; text that already
        // contains a bracket is left alone.
        if (ipifo.ai_family == 30) {
          if (!hostFormat.Contains ("[")) {
            hostFormat = string.Format ("[{0}]", hostFormat);
          }
        }
        return hostFormat;
      }
      set {
        _host = value;
      }
    }

    public string HostIfV6 {
      get {
        // Host already brackets family 30 entries, so this yields the same text as Host.
        string hostFormat = Host;
        if (ipifo.ai_family == 30) {
          if (!hostFormat.Contains ("[")) {
            hostFormat = string.Format ("[{0}]", hostFormat);
          }
        }
        return hostFormat;
      }
    }
    public int Port { get; set; }
    public string realUrl { get; set; }
    public string PathAndQuery { get; set; }

    public IpInfo ipifo { get; set; }

    /// <summary>
    /// Only the first call creates ipBase. Later calls still resolve the address, but the base
    /// stays unchanged. A literal IP is its own base. VerifyUrl may return null, which makes
    /// tcpsocket.ipifo throw here.
    /// </summary>
    public static void SetIPBase (string configAddress)
    {
      
      var tcpsocket = VerifyUrl (configAddress);
      if (null == ipBase) {
          ipBase = new IPBase (tcpsocket.ipifo.szIp ?? tcpsocket.realUrl);
      }
    }
    private static bool isIP (string address)
    {
      if (address.Contains ("http://")) {
        return false;
      }
      if (address.Contains ("https://")) {
        return false;
      }
      if (address.Contains ("www.")) {
        return false;
      }
      System.Net.IPAddress oip;
      if(!System.Net.IPAddress.TryParse(address,out oip)) {
          return false;
      }
      switch(oip.AddressFamily){
      case AddressFamily.InterNetwork:
        // IPAddress.TryParse also accepts shortened forms such as 10.1, so IPv4 needs four
        // non-empty dotted parts; 10.1 parses but splits into two parts and is rejected.
        if(address.Length > 6 && address.Contains("."))
        {

         string[] ips =  address.Split(new char[]{'.'});
         if(ips.Length == 4 && ips[0].Length > 0 && ips[1].Length > 0 && ips[2].Length > 0 && ips[3].Length > 0)
         {
           return true;
         }
        }
        break;
      case AddressFamily.InterNetworkV6:
        if (address.Contains(":")) {
          return true;
        }
        break;
      }
      return false;
    }
    public Socket CreateSocket (int MAX_BUFFER_SIZE = 0, bool NoDelay = false)
    {
      AddressFamily ai_fam = AddressFamily.InterNetwork;
      // Family 30 selects an IPv6 socket; anything else, including 0 from a default IpInfo, gives
      // IPv4.
      if (ipifo.ai_family == 30) {
        ai_fam = AddressFamily.InterNetworkV6;
      }
      Dbg.DEBUG_MSG ("Create Socket ai_fram:" + ai_fam.ToString() + ", Host: " + Host + ", Port: " + Port);
      Socket socket = new Socket (ai_fam, SocketType.Stream, ProtocolType.Tcp);
      // Zero or a negative size keeps the system default receive buffer.
      if (MAX_BUFFER_SIZE > 0) {
        socket.ReceiveBufferSize = MAX_BUFFER_SIZE;
      }
      socket.NoDelay = NoDelay;
      return socket;
    }

    public Socket CreateSocketAndConnect (int MAX_BUFFER_SIZE = 0, bool NoDelay = false)
    {
      Socket socket = CreateSocket (MAX_BUFFER_SIZE, NoDelay);
      // Connects by the Host text, which is bracketed for IPv6; Socket.Connect throws on failure
      // rather than returning an unconnected socket.
      socket.Connect (Host, Port);
      if (socket.Connected) {
        Dbg.DEBUG_MSG ("Connect to :, Host: " + Host + ", Port: " + Port + ",ai_fam: " + ipifo.ai_family.ToString());
      }
      return socket;
    }

    static private string getKey(string IpOrhost,int port,bool Ipv6 = false)
    {
      string key =  string.Format("http://{0}:{1}",IpOrhost,port);
      if (Ipv6 && !IpOrhost.StartsWith ("[")) {
        key = string.Format ("http://[{0}]:{1}", IpOrhost, port);
      }
      Dbg.DEBUG_MSG ("getKey: " + IpOrhost + ", port: " + port + ", Ipv6: " + Ipv6.ToString() + ", key: " + key.ToLower ());
      return key.ToLower ();
    }
    static private void AddMap(string key,IpInfo info)
    {
      Dbg.DEBUG_MSG("AddMap ip: " + key + ", ipdest: " + info.szIp + ", ai_fam: " + info.ai_family);
      // Stripping brackets lets [::1] and ::1 share one entry; a repeated key overwrites the
      // earlier result.
      string sKey = key.Replace ("[", string.Empty).Replace ("]", string.Empty);  
      if (ipMaps.ContainsKey (sKey)) {
          ipMaps [sKey] = info;
      } else {
        ipMaps.Add (sKey, info);
      }
    }
    /// <summary>
    /// Resolves only through ipBase.RealIPFromBase and returns null when that yields nothing.
    /// ipBase is used without a null check, so SetIPBase must have run. A colon in the mapped IP
    /// decides IPv6 bracketing.
    /// </summary>
    public static TCPSocket VerifySubIP(string subip, int port)
    {
      IpInfo info;
      // 如果是ipbase地区服，优先检查
      string realIP = ipBase.RealIPFromBase (subip);
      if (!string.IsNullOrEmpty (realIP)) {
        info = new IpInfo ();
        info.szIp = realIP;
        info.ai_family = ipBase.ai_fam;
      } else {
        return null;
      }
      return new TCPSocket(info.szIp,port,getKey(info.szIp,port,info.szIp.Contains(":")),string.Empty,info);
    }
    public static TCPSocket VerifyIP(string sourceIP,int port)
    {
      if (!isIP (sourceIP)) {
        
        //不是ip，多数情况是地址了
        string urlTmp = sourceIP;
        // A host without a port gets a scheme and the caller's port, since VerifyUrl reads the host
        // and the port from the parsed Uri.
        if (!urlTmp.Contains (":")) {
          urlTmp = "http://" + urlTmp + ":" + port.ToString ();
        }
        return VerifyUrl (urlTmp);
      }
      
      
      bool bIpv6 = false;
      // 记录是ipv6
      if (sourceIP.Contains (":")) {
        bIpv6 = true;
      }
      string key = getKey(sourceIP,port,bIpv6);
        
      IpInfo info;
      
      string sKey = sourceIP.Replace ("[", string.Empty).Replace ("]", string.Empty);
      // 是ip,判断有没有对应映射
      if (ipMaps.ContainsKey (sKey)) {
        info = ipMaps [sKey];
      } else {
        // 先检查base地址，如果不是base加速ip，直接下一步
        string ipbase = string.Empty;
        
        if( null != ipBase)
        {
          // The base lookup uses the string as given, brackets included.
          ipbase = ipBase.RealIP(sourceIP);
        }
        
        if (string.IsNullOrEmpty (ipbase)) {
          // Parsing the key hands CheckRealIP the host, port and host type; for IPv6, Uri.Host
          // keeps the brackets, which AddMap strips when caching.
          Uri uri = new Uri (key);
          info = CheckRealIP (uri.Host, uri.Port, uri.HostNameType);  
        } else {
          info = new IpInfo();
          info.szIp = ipbase;
          info.ai_family = ipBase.ai_fam;
        }


          
      }
      
      // 没有找到对应真实IP

      if (string.IsNullOrEmpty (info.szIp)) {
        return null;
      }
      
      // The key is rebuilt from the resolved IP, which may differ from sourceIP, and PathAndQuery
      // stays empty for plain IP input.
      bIpv6 = false;
        if (info.ai_family == 30) {
          bIpv6 = true;
        }
      return new TCPSocket(info.szIp,port,getKey(info.szIp,port,bIpv6),string.Empty,info);
    }
    public static TCPSocket VerifyUrl (string address)
    {
      Dbg.DEBUG_MSG("VerifyUrl: " + address);
      try {
        
        // A literal IP returns a bare TCPSocket with only realUrl set; ipifo keeps its default,
        // with a null szIp and family 0.
        if (isIP (address)) {      
          TCPSocket infoip = new TCPSocket();
          infoip.realUrl = address;
          return infoip;  
        }
        
        Uri uri = new Uri (address);

        
        IpInfo info;
        info = new IpInfo ();
        info.szIp = string.Empty;
        info.ai_family = 0;
        

        string sKey = uri.Host.Replace ("[", string.Empty).Replace ("]", string.Empty);
        if (ipMaps.ContainsKey (sKey)) {
          info = ipMaps[sKey];
        } else {
          // 先检查base地址，如果不是base加速ip，直接下一步
          string ipbase = string.Empty;
          
          // Only non-DNS hosts are looked up in ipBase; DNS names always go on to CheckRealIP.
          if(ipBase != null && uri.HostNameType != UriHostNameType.Dns)
          {
            ipbase = ipBase.RealIP(uri.Host);
            if(!string.IsNullOrEmpty(ipbase))
            {
              info = new IpInfo ();
              info.szIp = ipbase;
              info.ai_family = ipBase.ai_fam;
            }
          }
          
          // 不是base加速ip,需要ping
          if (string.IsNullOrEmpty (ipbase)) {
            info = CheckRealIP (uri.Host, uri.Port, uri.HostNameType);
          }
          
        }
        
        // 没有找到对应真实IP
        if (string.IsNullOrEmpty (info.szIp)) {
          return null;
        }
        string key = getKey(info.szIp,uri.Port,info.szIp.Contains(":"));
        if (uri.Port == 80) {
          key = key.Substring(0, key.Length - ":80".Length);
        }

        // 创建套接字
        string realUrl = key + uri.PathAndQuery;
        TCPSocket socket = new TCPSocket(info.szIp,uri.Port,realUrl,uri.PathAndQuery,info);
        Dbg.DEBUG_MSG ("VerifyUrl: " + address + ", realUrl: " + socket.realUrl);
        return socket;
      } catch (Exception e) {
        // Malformed URIs, DNS failures and other exceptions end here and turn into a null result.
        Dbg.ERROR_MSG(e.ToString ());
      }
      
      return null;
    }
    /// <summary>
    /// Returns every IPv4 and IPv6 address from DNS and drops other families; GetHostEntry throws
    /// when the name cannot be resolved.
    /// </summary>
    static IpInfo[] getFromDNS (string iporhosname)
    {
      Dbg.DEBUG_MSG("get dns:" + iporhosname);    
      List<IpInfo> infos = new List<IpInfo>();
      IPHostEntry hostEntry = Dns.GetHostEntry (iporhosname);
      
      foreach (IPAddress address in hostEntry.AddressList) {
        Dbg.DEBUG_MSG("AddressList IP:" + address.ToString());
        IpInfo info;
        info = new IpInfo ();
        info.szIp = address.ToString ();
        info.ai_family = 0;
        if (address.AddressFamily == AddressFamily.InterNetwork) {
          info.ai_family = (int)AddressFamily.InterNetwork;
        }
        if (address.AddressFamily == AddressFamily.InterNetworkV6) {
          info.ai_family = 30;
        }
        if (info.ai_family != 0) {
          infos.Add(info);
        }
      }
      return infos.ToArray ();
    }
    /// <summary>
    /// Resolves the host and caches the first candidate that accepts a TCP connection. If none
    /// connects, the result has an empty szIp.
    /// </summary>
    public static IpInfo CheckRealIP(string ip,int port = 80, UriHostNameType type = UriHostNameType.IPv4)
    {
      Dbg.DEBUG_MSG (string.Format ("CheckRealIP ip:{0},port: {1}, type: {2}", ip, port, type.ToString()));
      IpInfo[] ipinfos = null;
      // 域名类型，由dns服务器解析，返回ip列表
      if (type == UriHostNameType.Dns) {
        ipinfos = getFromDNS (ip);
      } else if (type == UriHostNameType.IPv6) {
        // An IPv6 literal is used as given, without any lookup.
        IpInfo infoTmp;
        infoTmp = new IpInfo ();
        infoTmp.szIp = ip;
        infoTmp.ai_family = 30;
        ipinfos = new IpInfo[1];
        ipinfos[0] = infoTmp;
      } else if (type == UriHostNameType.IPv4) { 
         ipinfos = getFromDNS (ip);
         for (int i = 0; i < ipinfos.Length; i++) {
           Dbg.DEBUG_MSG ("Source IP" + ip + ", Des IP: " + ipinfos [i].szIp + ", ai_family = " + ipinfos [i].ai_family);
         }
      }

      // A single candidate is cached and returned without a connection test; an IPv6 result is
      // also cached under its own address when that differs from the input.
      if (ipinfos.Length == 1 ) {
         IpInfo info = ipinfos[0];
         bool bIpv6 = info.ai_family == 30;
         AddMap(ip,info);
         if (bIpv6 && ip != info.szIp) {
           AddMap (info.szIp, info);
         }
         return info;
      }
        
        Dbg.DEBUG_MSG("ipinfos.Length:" + ipinfos.Length);
        // With several candidates, each is tried in order with a real TCP connect; the first that
        // connects is closed at once and cached under the input host.
        foreach(IpInfo info in ipinfos){
          
          Dbg.DEBUG_MSG("Ai Family:" + info.ai_family.ToString() + ", IP: " + info.szIp + ", port: " + port.ToString());
          bool bIpv6 = false;
          AddressFamily ai_fam = AddressFamily.Unspecified;
          if (info.ai_family == (int)AddressFamily.InterNetwork) {
            ai_fam = AddressFamily.InterNetwork;
          } else if (info.ai_family == 30) {
            ai_fam = AddressFamily.InterNetworkV6;
            bIpv6 = true;
          }
          // Families other than IPv4 and 30 are skipped, leaving the remaining candidates to be
          // tried.
          if (ai_fam == AddressFamily.Unspecified) {
            Dbg.ERROR_MSG("Invalid Ai Family:" + info.ai_family.ToString());
            continue;
          }
          Socket socket = null;
          try {
            socket = new Socket(ai_fam, SocketType.Stream, ProtocolType.Tcp);
          } catch(Exception ex) {
            Dbg.ERROR_MSG("Not Create Socket :" + info.ai_family.ToString()+",ex:" + ex.ToString());
            continue;
          }
        
          try {
            socket.Connect (info.szIp, port);
          } catch (Exception e) {
            Dbg.ERROR_MSG("Socket cannot connect :" + info.szIp +", port:" + port +", ex: " + e.ToString());
            continue;
          }

          if (socket.Connected) {
            Dbg.DEBUG_MSG ("Socket connect to :" + info.szIp + ", port:" + port);
            socket.Close();
            AddMap(ip,info);
              if (bIpv6 && ip != info.szIp) {
                 AddMap (info.szIp, info);
              }
            return info;
          } else {
            Dbg.ERROR_MSG("Socket not connect to:" + info.szIp + ", port:" + port);
            if (null != socket && socket.Connected) {
              socket.Close();
            }
          }
        }
        Dbg.ERROR_MSG("Can not check ip invalid:" + ip + ", port:" + port);
        // Reached when no candidate connected or DNS returned none; the empty szIp makes VerifyIP
        // and VerifyUrl return null.
        return new IpInfo {szIp = string.Empty}; 
    }
  }
}
