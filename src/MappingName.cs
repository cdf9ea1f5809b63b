/*
 * Turns device node names and status codes into display text using two lookup tables built once.
 * GetInstance fills both static dictionaries under a lock on its first call, then hands out the
 * single instance. Because the constructor is private, no instance, and so no lookup, can exist
 * before the tables are built. GetProperNameOfNode splits a node name on '_' and ':', looks up the
 * first segment, and appends the instance and board numbers. GetProperNameOfError maps a status
 * code and wraps most results as Error(...). A name that matches nothing is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace IonConfigTool
{
    ///////////////////////////////////////////////////////////////////////////////
    //
    //                              MappingName
    //
    ///////////////////////////////////////////////////////////////////////////////
    internal class MappingName
    {
        /// <summary>
        /// Keys for single-segment nodes carry no '_', because a name without '_' or ':' is looked
        /// up exactly as it stands.
        /// </summary>
        private const string DEVICE = "device";
        private const string BOARD = "board";
        private const string WEBSERVER = "webserver";
        private const string SYSTEM = "system";
        private const string RTSP_SERVER = "rtspserver";

        /// <summary>
        /// Prefix keys end in '_' to match how GetProperNameOfNode rebuilds the first segment of a
        /// multi-segment name: "serialport_1" finds this key, while a bare "serialport" finds
        /// nothing.
        /// </summary>
        private const string SERIAL_PORT = "serialport_";

        private const string VIDEO_INPUT = "videoinput_";
        private const string VIDEO_INPUT_COMPRESSION_PRIMARY = "h264_";
        private const string VIDEO_INPUT_COMPRESSION_MJPEG = "mjpeg_";
        /// <summary>
        /// This key and the privacy, recording and ptz keys below have no '_', so they match only a
        /// bare name such as "text"; "text_1" is looked up as "text_", which is not a key.
        /// </summary>
        private const string VIDEO_INPUT_TEXT_OVERLAY = "text";
        private const string VIDEO_INPUT_MOTION_DETECTION = "roi_";
        private const string VIDEO_INPUT_PRIVACY_ZONES = "privacy";
        private const string VIDEO_INPUT_RECORDING = "recording";
        private const string VIDEO_INPUT_PTZ = "ptz";

        private const string VIDEO_OUTPUT = "videooutput_";
        private const string AUDIO_INPUT = "audioinput_";
        /// <summary>
        /// Shared by audio input and output nodes; without a '_', it matches only the bare name
        /// "codec".
        /// </summary>
        private const string AUDIO_INOUTPUT_CODEC = "codec";
        private const string AUDIO_OUTPUT = "audiooutput_";
        private const string RECORDER = "recorder";
        private const string EVENT_RECORDER = "eventrecorder";
        private const string SENSOR = "sensor";

        /// <summary>
        /// Maps a node-name key to display text. Keys are lowercase and compared case-sensitively,
        /// so "Device" finds nothing while "device" gives "Device". It is written only by
        /// InitializeDict and only read afterwards.
        /// </summary>
        private static Dictionary<string, string> m_KeyMapping;
        /// <summary>
        /// Maps a status code to display text; used by GetProperNameOfError.
        /// </summary>
        private static Dictionary<string, string> m_StatusKeyMapping;
        private static MappingName      s_Instance            = null;
        private static object           s_LockObject          = new object();

        private MappingName()
        {
        }

        /// <summary>
        /// Both dictionaries are built inside the lock before s_Instance is set, so a second thread
        /// waits and then gets the finished tables; every call takes the lock, even after the
        /// first.
        /// </summary>
        public static MappingName GetInstance()
        {
            lock (s_LockObject)
            {
                if (s_Instance == null)
                {
                    InitializeDict();
                    InitializeStatusDict();
                    s_Instance = new MappingName();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// An exact, case-sensitive lookup; a missing key gives string.Empty, which callers treat
        /// as no match, so no display text here may itself be empty.
        /// </summary>
        private string GetStringByKey(string key)
        {
            if (m_KeyMapping.ContainsKey(key))
            {
                return m_KeyMapping[key];
            }
            return string.Empty;
        }

        private string GetStringByValue(string value)
        {
            try
            {
                if (m_KeyMapping.ContainsValue(value))
                {
                    var valueMap = m_KeyMapping.FirstOrDefault(x => x.Value == value);
                    return valueMap.Key;
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static void InitializeDict()
        {
            // Add throws ArgumentException on a repeated key, so every key below must be unique.
            // Otherwise the first GetInstance call fails, the lock is released and s_Instance
            // stays null, and the next call rebuilds from a new dictionary.
            m_KeyMapping = new Dictionary<string, string>();
            // These top-level nodes have no instance number: "device" displays as "Device", but
            // "device_2" is looked up as "device_" and comes back unchanged.
            m_KeyMapping.Add(DEVICE, "Device");
            m_KeyMapping.Add(BOARD, "Board");
            m_KeyMapping.Add(WEBSERVER, "WebServer");
            m_KeyMapping.Add(SYSTEM, "System");
            m_KeyMapping.Add(RTSP_SERVER, "RTSP Server");
            m_KeyMapping.Add(SENSOR, "Sensor");
            m_KeyMapping.Add(SERIAL_PORT, "Serial Port");
            // For a multi-instance node, "videoinput_2" splits into ["videoinput", "2"], finds
            // "videoinput_" and displays as "Video Input 2".
            m_KeyMapping.Add(VIDEO_INPUT, "Video Input");
            // Encoder prefixes match like the other '_' keys: "h264_1" gives "H264 1" and
            // "mjpeg_0" gives "MJPEG 0".
            m_KeyMapping.Add(VIDEO_INPUT_COMPRESSION_PRIMARY, "H264");
            m_KeyMapping.Add(VIDEO_INPUT_COMPRESSION_MJPEG, "MJPEG");
            // A bare "text" displays as "Text Overlay", and "roi_3" on the next line displays as
            // "Motion Detection Region 3".
            m_KeyMapping.Add(VIDEO_INPUT_TEXT_OVERLAY, "Text Overlay");
            m_KeyMapping.Add(VIDEO_INPUT_MOTION_DETECTION, "Motion Detection Region");
            m_KeyMapping.Add(VIDEO_INPUT_PRIVACY_ZONES, "Privacy zones");
            m_KeyMapping.Add(VIDEO_INPUT_RECORDING, "Recording");
            // A bare "ptz" displays as "Pan Tilt Zoom"; a numbered "ptz_1" looks up "ptz_" and is
            // not mapped.
            m_KeyMapping.Add(VIDEO_INPUT_PTZ, "Pan Tilt Zoom");
            m_KeyMapping.Add(VIDEO_OUTPUT, "Video Output");
            m_KeyMapping.Add(AUDIO_INPUT, "Audio Input");
            m_KeyMapping.Add(AUDIO_OUTPUT, "Audio Output");
            m_KeyMapping.Add(AUDIO_INOUTPUT_CODEC, "Codec");
            m_KeyMapping.Add(RECORDER, "Recorder");
            m_KeyMapping.Add(EVENT_RECORDER, "Event Recorder");
            // From here on the keys are property names, and only an exact whole name maps:
            // "macaddress" gives "Mac Address", while "macaddress_1" or "MacAddress" stays as it
            // is.
            m_KeyMapping.Add("count", "Count");
            m_KeyMapping.Add("detected", "Detected");
            m_KeyMapping.Add("macaddress", "Mac Address");
            m_KeyMapping.Add("authenticationmode", "Authentication Mode");
            m_KeyMapping.Add("port", "Port");
            m_KeyMapping.Add("sslport", "SSL Port");
            m_KeyMapping.Add("usehttps", "Use Https");
            m_KeyMapping.Add("accepthttpsonly", "Accept Https Only");
            m_KeyMapping.Add("enableftp", "Enable FTP");
            m_KeyMapping.Add("ftpport", "Ftp Port");
            m_KeyMapping.Add("discoverydomain", "Discovery Domain");
            m_KeyMapping.Add("url", "Url");
            m_KeyMapping.Add("protocolversion", "Protocol Version");
            m_KeyMapping.Add("rebootsupported", "Reboot Supported");
            m_KeyMapping.Add("deviceid", "Device ID");
            m_KeyMapping.Add("ipversion", "IP Version");
            m_KeyMapping.Add("addressingtype", "Addressing Type");
            m_KeyMapping.Add("ntpserveraddressingtype", "Ntp Server Addressing Type");
            m_KeyMapping.Add("ntpserverhostname", "Ntp Server Hostname");
            // Matching is exact rather than by prefix, so "serialnum2" here and "serialnum" below
            // are separate entries and neither affects the other.
            m_KeyMapping.Add("serialnum2", "Serial Number 2");
            m_KeyMapping.Add("accesslevel", "Access Level");
            m_KeyMapping.Add("boardtype", "Board Type");
            m_KeyMapping.Add("productid", "Product Id");
            m_KeyMapping.Add("datetimemode", "Date Time Mode");
            m_KeyMapping.Add("datetime", "Date Time");
            m_KeyMapping.Add("gmtoffset", "GMT Offset");
            m_KeyMapping.Add("timezone", "Time Zone");
            m_KeyMapping.Add("devicename", "Device Name");
            m_KeyMapping.Add("producttype", "Product Type");
            m_KeyMapping.Add("productoptiontype", "Production Option Type");
            m_KeyMapping.Add("productcategory", "Product Category");
            m_KeyMapping.Add("uptime", "Uptime");
            m_KeyMapping.Add("serialnum", "Serial Number");
            m_KeyMapping.Add("firmwareversion", "Firmware Version");
            m_KeyMapping.Add("firmwareversionbuild", "Firmware Version Build");
            m_KeyMapping.Add("company", "Company");
            m_KeyMapping.Add("model", "Model");
            m_KeyMapping.Add("automaticboot", "Automatic Boot");
            m_KeyMapping.Add("delayedboottime", "Delayed Boot Time");
            m_KeyMapping.Add("processorinfo", "Processor Info");
            m_KeyMapping.Add("storageinfo", "Storage Info");
            m_KeyMapping.Add("physicalmemoryinfo", "Physical Memory Info");
            m_KeyMapping.Add("supportinfo", "Support Info");            
            m_KeyMapping.Add("discoveryenabled", "Discovery Enabled");
            // Position in this list has no effect on lookup; "smtpto", for example, is added near
            // the end of the method.
            m_KeyMapping.Add("smtphost", "Smtp Host");
            m_KeyMapping.Add("smtpport", "Smtp Port");
            m_KeyMapping.Add("smtpusername", "Smtp Username");
            m_KeyMapping.Add("smtppassword", "Smtp Password");
            m_KeyMapping.Add("smtpfrom", "Smtp From");
            m_KeyMapping.Add("interfaces", "Interfaces");
            // The network keys keep v4 and v6 as separate entries: "ipaddressv4" gives "IP Address
            // v4" and "ipaddressv6" gives "IP Address v6".
            m_KeyMapping.Add("dhcpv4enabled", "DHCP v4 Enabled");
            m_KeyMapping.Add("dhcpv6enabled", "DHCP v6 Enabled");
            m_KeyMapping.Add("hostname", "Hostname");
            m_KeyMapping.Add("nicspeed", "Nic Speed");
            m_KeyMapping.Add("currentnicspeed", "Current Nic Speed");
            m_KeyMapping.Add("ipaddressv4", "IP Address v4");
            m_KeyMapping.Add("ipaddressv6", "IP Address v6");
            m_KeyMapping.Add("subnetmaskv4", "Subnet Mask v4");
            m_KeyMapping.Add("subnetmaskv6", "Subnet Mask v6");
            m_KeyMapping.Add("gatewayv4", "Gateway v4");
            m_KeyMapping.Add("gatewayv6", "Gateway v6");
            m_KeyMapping.Add("defaultdomainname", "Default Domain Name");
            m_KeyMapping.Add("primarydnsv4", "Primary DNS v4");
            m_KeyMapping.Add("primarydnsv6", "Primary DNS v6");
            m_KeyMapping.Add("secondarydnsv4", "Secondary DNS v4");
            m_KeyMapping.Add("secondarydnsv6", "Secondary DNS v6");
            m_KeyMapping.Add("ssid", "SSID");
            m_KeyMapping.Add("passkey", "Pass Key");
            m_KeyMapping.Add("enabled", "Enabled");
            m_KeyMapping.Add("keyframerequestmethod", "Key Frame Request Method");
            m_KeyMapping.Add("modepossiblevalues", "Mode Possible Values");
            m_KeyMapping.Add("tcpport", "TCP Port");
            m_KeyMapping.Add("mode", "Mode");
            m_KeyMapping.Add("baudrate", "Baud Rate");
            m_KeyMapping.Add("databits", "Data Bits");
            m_KeyMapping.Add("stopbits", "Stop Bits");
            m_KeyMapping.Add("parity", "Parity");
            m_KeyMapping.Add("duplexmode", "Duplex Mode");
            // The display text can say more than the key does: "direction" shows as "Direction
            // Mode".
            m_KeyMapping.Add("direction", "Direction Mode");
            m_KeyMapping.Add("instance", "Instance");
            m_KeyMapping.Add("description", "Description");
            m_KeyMapping.Add("srcinput", "Src Input");
            m_KeyMapping.Add("dstaddress", "Dst Address");
            m_KeyMapping.Add("dstport", "Dst Port");

            m_KeyMapping.Add("inputtypelist", "Input Type List");
            m_KeyMapping.Add("inputtype", "Input Type");
            m_KeyMapping.Add("codecs", "Codecs");
            m_KeyMapping.Add("connectiontype", "Connection Type");
            // "id" maps only as a whole name; "id_1" is looked up as "id_" and stays unchanged.
            m_KeyMapping.Add("id", "Id");
            m_KeyMapping.Add("audiomode", "Audio Mode");
            m_KeyMapping.Add("sampling", "Sampling");
            m_KeyMapping.Add("gain", "Gain");
            m_KeyMapping.Add("compression", "Compression");
            m_KeyMapping.Add("rtspabsolutepath", "Rtsp Absolute Path");
            m_KeyMapping.Add("audioinputid", "Audio Input Id");
            m_KeyMapping.Add("codectype", "Codec Type");
            m_KeyMapping.Add("name", "Name");
            m_KeyMapping.Add("multicastipaddress", "Multicast Ip Address");
            m_KeyMapping.Add("multicastport", "Multicast Port");
            m_KeyMapping.Add("multicastttl", "Multicast TTL");
            m_KeyMapping.Add("rtptransporttype", "Rtp Transport Type");
            m_KeyMapping.Add("rtpunicasttransportenabled", "Rtp Unicast Transport Enabled");
            m_KeyMapping.Add("rtpmulticasttransportenabled", "Rtp Multicast Transport Enabled");
            // The display text need not be derived from the key: "law" shows as "G711Law".
            m_KeyMapping.Add("law", "G711Law");
            m_KeyMapping.Add("bitrate", "Bit Rate");
            m_KeyMapping.Add("aactype", "Aac Type");
            m_KeyMapping.Add("alwayson", "Always On");
            m_KeyMapping.Add("changeanalogformatsupported", "Change Analog Format Supported");
            m_KeyMapping.Add("mjpegcount", "Mjpeg Count");
            
            m_KeyMapping.Add("mjpegconnectiontype", "Mjpeg Connection Type");
            m_KeyMapping.Add("h264connectiontype", "H264 Connection Type");
            // "roicount" is one whole key, unrelated to the "roi_" prefix, since a name without
            // separators is looked up as it stands.
            m_KeyMapping.Add("roicount", "Region of Interest Count");
            m_KeyMapping.Add("inputlockstatechangecount", "Input Lock State Change Count");
            m_KeyMapping.Add("mediaassociation", "Media Association");
            m_KeyMapping.Add("brightness", "Brightness");
            m_KeyMapping.Add("contrast", "Contrast");
            m_KeyMapping.Add("saturation", "Saturation");
            m_KeyMapping.Add("hue", "Hue");
            m_KeyMapping.Add("standard", "Standard");
            m_KeyMapping.Add("deinterlacing", "Deinterlacing");
            m_KeyMapping.Add("motionencoder", "Motion Encoder");
            m_KeyMapping.Add("inputlockstate", "Input Lock State");
            m_KeyMapping.Add("sourceframerate", "Source Framerate");
            m_KeyMapping.Add("widescreenconversion", "Widescreen Conversion");
            m_KeyMapping.Add("secondencoderselect", "Second Encoder Select");
            m_KeyMapping.Add("digitalinputformat", "Digital Input Format");

            // "ptzid" is its own key, separate from the bare "ptz" section key above.
            m_KeyMapping.Add("controlprotocol", "Control Protocol");
            m_KeyMapping.Add("defaultpreset", "Default Preset");
            m_KeyMapping.Add("maxtiltspeed", "Max Tilt Speed");
            m_KeyMapping.Add("maxpanspeed", "Max Pan Speed");
            m_KeyMapping.Add("autopatrolspeed", "Auto Patrol Speed");
            m_KeyMapping.Add("ptzid", "PTZ Id");
            m_KeyMapping.Add("serialportid", "Serial Port Id");

            m_KeyMapping.Add("string1position", "String1 Position");
            m_KeyMapping.Add("string1size", "String1 Size");
            m_KeyMapping.Add("string1", "String1");
            m_KeyMapping.Add("string2position", "String2 Position");
            m_KeyMapping.Add("string2size", "String2 Size");
            m_KeyMapping.Add("string2", "String2");            
            // Zones are listed one by one up to 16; "zone17" has no entry and is returned
            // unchanged.
            m_KeyMapping.Add("zone1", "Zone 1");
            m_KeyMapping.Add("zone2", "Zone 2");
            m_KeyMapping.Add("zone3", "Zone 3");
            m_KeyMapping.Add("zone4", "Zone 4");
            m_KeyMapping.Add("zone5", "Zone 5");
            m_KeyMapping.Add("zone6", "Zone 6");
            m_KeyMapping.Add("zone7", "Zone 7");
            m_KeyMapping.Add("zone8", "Zone 8");
            m_KeyMapping.Add("zone9", "Zone 9");
            m_KeyMapping.Add("zone10", "Zone 10");
            m_KeyMapping.Add("zone11", "Zone 11");
            m_KeyMapping.Add("zone12", "Zone 12");
            m_KeyMapping.Add("zone13", "Zone 13");
            m_KeyMapping.Add("zone14", "Zone 14");
            m_KeyMapping.Add("zone15", "Zone 15");
            m_KeyMapping.Add("zone16", "Zone 16");

            m_KeyMapping.Add("sensortype", "Sensor Type");
            m_KeyMapping.Add("mirror", "Mirror");
            m_KeyMapping.Add("slowshutter", "Slow Shutter");
            m_KeyMapping.Add("slowshutterfradjust", "Slow Shutter Fr Adjust");
            m_KeyMapping.Add("detailenhancement", "Detail Enhancement");
            m_KeyMapping.Add("sharpness", "Sharpness");
            m_KeyMapping.Add("brightnesssupression", "Brightness Supression");
            m_KeyMapping.Add("daynight", "Day Night");
            m_KeyMapping.Add("daynightgain1", "Day Night Gain 1");
            m_KeyMapping.Add("daynightgain2", "Day Night Gain 2");

            // Pairs such as "minbitrate" and "maxbitrate", or "minqp" and "maxqp", are separate
            // exact keys with separate display texts.
            m_KeyMapping.Add("format", "Format");
            m_KeyMapping.Add("minbitrate", "Min Bit Rate");
            m_KeyMapping.Add("maxbitrate", "Max Bit Rate");

            m_KeyMapping.Add("resolutionlist", "Resolution List");
            m_KeyMapping.Add("resolutionwidth", "Resolution Width");
            m_KeyMapping.Add("resolutionheight", "Resolution Height");
            m_KeyMapping.Add("videoinputid", "Video Input Id");
            m_KeyMapping.Add("videopositionx", "Video Postion X");
            m_KeyMapping.Add("videopositiony", "Video Postion Y");
            m_KeyMapping.Add("resolution", "Resolution");
            m_KeyMapping.Add("skiprate", "Skip Rate");
            m_KeyMapping.Add("encoderquality", "Encoder Quality");
            m_KeyMapping.Add("minqp", "Min Qp");
            m_KeyMapping.Add("maxqp", "Max Qp");
            m_KeyMapping.Add("intrainterval", "Intra Interval");
            m_KeyMapping.Add("vbraggressiveness", "Vbr Aggressiveness");
            m_KeyMapping.Add("profile", "Profile");
            m_KeyMapping.Add("motionbitmapenable", "Motion BitMap Enable");
            m_KeyMapping.Add("lowlatency", "Low Latency");
            m_KeyMapping.Add("position", "Position");
            m_KeyMapping.Add("motiononthreshold", "Motion On Threshold");
            m_KeyMapping.Add("motionoffthreshold", "Motion Off Threshold");
            m_KeyMapping.Add("sensitivity", "Sensitivity");
            m_KeyMapping.Add("framecount", "Frame Count");
            m_KeyMapping.Add("srcencoder", "Src Encoder");
            m_KeyMapping.Add("encoderrecorded", "Encoder Recorded");
            m_KeyMapping.Add("recordmode", "Record Mode");
            m_KeyMapping.Add("recordingmode", "Recording Mode");

            m_KeyMapping.Add("ioinputsource", "IO Input Source");
            m_KeyMapping.Add("ioinputstate", "IO Input State");
            m_KeyMapping.Add("retentiontime", "Retention Time");
            m_KeyMapping.Add("strictretentiontime", "Strict Retention Time");
            m_KeyMapping.Add("muteaudio", "Mute Audio");

            m_KeyMapping.Add("outputconnector", "Output Connector");
            m_KeyMapping.Add("outputformat", "Output Format");
            m_KeyMapping.Add("outputhdformat", "Output Hd Format");
            m_KeyMapping.Add("bgcolor", "Bg Color");
            m_KeyMapping.Add("enablecontrastdivider", "Enable Contrast Divider");

            m_KeyMapping.Add("layout", "Layout");
            m_KeyMapping.Add("decodersequence", "Decoder Sequence");
            m_KeyMapping.Add("decodersequenceduration", "Decoder Sequence Duration");
            m_KeyMapping.Add("starve", "Starve");
            m_KeyMapping.Add("activeconnectionuri", "Active Connection URI");
            m_KeyMapping.Add("activeconnectionstatus", "Active Connection Status");
            m_KeyMapping.Add("decoder", "Decoder");
            m_KeyMapping.Add("dstoutput", "Dst Output");
            // "state", "defaultstate" and "outputstate" are separate keys, because no key is ever
            // matched by prefix or suffix.
            m_KeyMapping.Add("state", "State");
            m_KeyMapping.Add("defaultstate", "Default State");
            m_KeyMapping.Add("outputstate", "Output State");
            m_KeyMapping.Add("pulseduration", "Pulse Duration");
            m_KeyMapping.Add("triggeringtype", "Triggering Type");

            m_KeyMapping.Add("recordingstate", "Recording State");
            m_KeyMapping.Add("recorderstate", "Recorder State");

            m_KeyMapping.Add("serverdetectmethod", "Server Detect Method");
            m_KeyMapping.Add("serveraddress", "Server Address");
            m_KeyMapping.Add("serverdetecttimeout", "Server Detect Timeout");
            m_KeyMapping.Add("groomingmethod", "Grooming Method");
            m_KeyMapping.Add("maximumfileduration", "Maximum File Duration");
            m_KeyMapping.Add("maximumfilesize", "Maximum File Size");
            m_KeyMapping.Add("storageprofile", "Storage Profile");
            m_KeyMapping.Add("maxconcurrentplaybacksessions", "Max Concurrent Playback Sessions");
            m_KeyMapping.Add("customevents", "Custom Events");

            m_KeyMapping.Add("storageserveraddress", "Storage Server Address");
            m_KeyMapping.Add("storageserverhttpport", "Storage Server Http Port");
            m_KeyMapping.Add("storageserverrtspport", "Storage Server Rtsp Port");
            m_KeyMapping.Add("storagertsppath", "Storage Rtsp Path");

            m_KeyMapping.Add("topicfilters", "Topic Filters");

            m_KeyMapping.Add("retention", "Retention");
            m_KeyMapping.Add("ratecontrol", "Rate Control");
            m_KeyMapping.Add("quality", "Quality");
            
            m_KeyMapping.Add("smtpto", "Smtp To");
            m_KeyMapping.Add("ntppollinterval", "Ntp Poll Interval");
            m_KeyMapping.Add("ntpserver", "Ntp Server");
            m_KeyMapping.Add("multipartcompliant", "Multipart Compliant");
            m_KeyMapping.Add("multipartheaderboundry", "Multipart Header Boundry");
            m_KeyMapping.Add("multipartbodyboundry", "Multipart Body Boundry");
            // "maxspanspeed" shows the same text as "maxpanspeed", so two node names can share one
            // display name.
            m_KeyMapping.Add("maxspanspeed", "Max Pan Speed");

            // A new key must be lowercase and not already used above, and a prefix key for
            // numbered nodes must end in '_'.
            m_KeyMapping.Add("snmp", "SNMP");
        }

        private static void InitializeStatusDict()
        {
            // Built alongside m_KeyMapping on the first GetInstance call; the same uniqueness rule
            // for Add applies.
            m_StatusKeyMapping = new Dictionary<string, string>();
            m_StatusKeyMapping.Add("none", "None");
            m_StatusKeyMapping.Add("ok", "Ok");
            m_StatusKeyMapping.Add("invalid", "Invalid");
            // Codes match only in lowercase, so "OK" is not a key and GetProperNameOfError returns
            // it unchanged.
            m_StatusKeyMapping.Add("unknown", "Unknown");
            
            m_StatusKeyMapping.Add("notwritable", "Not Writable");
            m_StatusKeyMapping.Add("noaccess", "No Access");
            m_StatusKeyMapping.Add("wrongversion", "Wrong Version");
            m_StatusKeyMapping.Add("nochange", "No Change");
        }

        /// <summary>
        /// Follows the same contract as GetStringByKey: a missing code gives string.Empty.
        /// </summary>
        private string GetStatusStringByKey(string key)
        {
            if (m_StatusKeyMapping.ContainsKey(key))
            {
                return m_StatusKeyMapping[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// Works only through an instance from GetInstance, which has filled the tables. A null
        /// name throws on Split, and an empty name is not a key, so "" comes back as "".
        /// </summary>
        public string GetProperNameOfNode(string nodeName)
        {
            string[] keyWord = nodeName.Split(new char[] { '_', ':' });
            // More than one segment means a numbered node, so '_' is put back on the first segment
            // to match the prefix keys. "serialport_1" looks up "serialport_", and "videoinput:1"
            // also looks up "videoinput_" because ':' splits too.
            string key = keyWord.Length > 1 ? keyWord[0] + "_" : keyWord[0];

            if (GetStringByKey(key) != string.Empty)
            {
                // Three segments carry a board number in the last one: "videoinput_1:3" gives
                // ["videoinput", "1", "3"].
                if (keyWord.Length == 3)
                {
                    // A non-numeric third segment throws FormatException here. At 100 or more the
                    // board is dropped, so "videoinput_1:100" gives "Video Input 1"; below 100,
                    // "videoinput_1:3" gives "Board 3: Video Input 1".
                    if (Convert.ToInt32(keyWord[2]) >= 100)
                    {
                        // Calling GetInstance again only takes the lock and returns the same
                        // instance.
                        return string.Format("{0} {1}", GetInstance().GetStringByKey(key), keyWord[1]);
                    }
                    else
                    {
                        return string.Format("Board {0}: {1} {2}", keyWord[2], GetInstance().GetStringByKey(key), keyWord[1]);
                    }
                }
                else if (keyWord.Length == 2)
                {
                    // "audioinput_0" gives "Audio Input 0"; the instance text is copied as it is,
                    // so "audioinput_x" gives "Audio Input x".
                    return string.Format("{0} {1}", GetStringByKey(key), keyWord[1]);
                }
                else
                {
                    // Reached for one segment and also for four or more: "videoinput_1_2_3" gives
                    // just "Video Input" and drops the rest.
                    return string.Format("{0}", GetStringByKey(key));
                }
            }
            // Unmapped names come back exactly as given, separators and case included.
            return nodeName;
        }

        /// <summary>
        /// Codes other than "ok" and "notwritable" come back wrapped as Error(text): "noaccess"
        /// gives "Error(No Access)", while "ok" gives "Ok".
        /// </summary>
        public string GetProperNameOfError(string nodeName)
        {
            string mappedName = GetStatusStringByKey(nodeName);
            if (mappedName != string.Empty)
            {
                // The switch compares display texts, not codes, so renaming a value in
                // InitializeStatusDict also needs the matching case here, or that status loses its
                // Error(...) wrapper.
                switch (mappedName)
                {
                    case "No Access":
						mappedName = "Error(No Access)";
						break;
					case "Unknown":
						mappedName = "Error(Unknown)";
						break;
                    case "None":
                        mappedName = "Error(None)";
						break;
					case "Invalid":
						mappedName = "Error(Invalid)";
						break;
                    case "Wrong Version":
                        mappedName = "Error(Wrong Version)";
                        break;
                    case "No Change":
                        mappedName = "Error(No Change)";
                        break;
                }

                return mappedName;
            }
            // An unknown code such as "timeout" is returned unchanged, without the Error(...)
            // wrapper.
            return nodeName;
        }
    }
}
