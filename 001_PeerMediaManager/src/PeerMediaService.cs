/*
 * Streams video to a LAN peer whose IPv4 address arrives packed in a uint, together with a port.
 * PeerMediaService is a lazily created singleton: its constructor registers notification handlers,
 * initializes the player and starts a LAN domain login. StartMedia stores the stream settings, and
 * playback starts at once if a login has already produced a domain handle, or from the
 * login-success handler otherwise. StartStreamer posts encoder, frame rate and bitrate settings
 * through the shared notification manager, then fills one reused record and passes it to
 * PlayMedia. PeerMediaCmdReceiver and PeerMediaManagement forward calls to the PeerMediaService
 * and EncoderOption singletons, and EncoderOption keeps the last settings and reposts them in
 * groups through notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PeerMedia;

namespace PeerMediaManager
{
    /// <summary>
    /// StartMedia and the notification handlers share instance state: m_DomainHandle, m_iState and
    /// the stored settings decide when StartStreamer runs.
    /// </summary>
    public class PeerMediaService
    {
        public static string RegKey = @"Software\TalviVel Multimedia\ViVAStream";
        /// <summary>
        /// Set by OnJingleDomainStatusChange: true on a successful login to that domain, false on a
        /// failed one; a domain stop leaves it unchanged.
        /// </summary>
        public static bool isLogined = false;

        /// <summary>
        /// PM_FEATURE_VIDEO_BPS and the OEM option-set name hold the same text that
        /// EncoderOption.ApplyEncoderOptions uses as literals, and several other names here are
        /// repeated as fields there, so a change must be made in both classes.
        /// </summary>
        private static string PM_FEATURE_VIDEO_BPS = "PM_VS_VideoEncoder_Option_BitRate";
        private static string PM_FEATURE_VIDEO_FPS = "PM_Feature_Video_FPS";
        private static string PM_DESKTOP_CONFIG_OVERLAY_BLENDING = "PM_Desktop_Config_Overlay_Blending";
        private static string PM_FEATURE_VIDEOENCODER_OPTION = "PM_VS_VideoEncoder_Option_Flags";
        private static string PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_OEM = "PM_VS_VideoEncoder_OptionSet_OEM";
        private static string PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_PMPLAYER = "PM_VS_VideoEncoder_OptionSet_PMPlayer";
        private static string PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_PROFILE = "PM_VS_VideoEncoder_Option_Profile";
        private static string PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_SPEED = "PM_VS_VideoEncoder_Option_Speed";
        private static string VSCONFIG_DEFAULT = "Default";
        private static string PM_VSP_CONFIG_VSVIDEOENCODER_NAME = "PM_VSP_VSVideoEncoder_Name";
        private static string PM_VSP_CONFIG_VSPFILTER_NAME = "PM_VSP_VSPFilter_Name";

        public string PM_DESKTOP_CONFIG_ENABLE = "PM_Desktop_Enable";
        /// <summary>
        /// LoginDomain in the constructor is given this same notification name, which is the one
        /// OnLanDomainStatusChange is registered for.
        /// </summary>
        public string PM_NOTIFICATION_DOMAIN_STATUS_CHANGE = "PM_Notification_Domain_Status_Changed";
        public string PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE = "PM_Notification_JingleDomain_Status_Changed";
        public string LIVEDOMAIN_LAN = "LiveDomain_Lan";
        public string TestUserName = "streamtest@example.com";
        public string TestUserPassword = "YOUR_PASSWORD";
        /// <summary>
        /// Fetched once when the singleton is built; every post from this class goes through this
        /// one manager.
        /// </summary>
        private NotificationManagerManaged NotificationManager = NotificationManagerManaged.defaultNotificationManager();
        private PropertyManagerManaged PropertyManager = PropertyManagerManaged.defaultPropertyManager();
        private BelongingsManagerManaged m_pBelongingsManager;
        /// <summary>
        /// Static, but assigned in the private constructor, so they stay null until Instance has
        /// been read once.
        /// </summary>
        public static PMPlayerManaged m_pPMPlayer;
        public static CommandManagerManaged m_pCommandManager;
        /// <summary>
        /// One record reused by every StartStreamer call; its fields are overwritten on each call,
        /// except m_FeatureOptions, which is assigned only when audio is disabled.
        /// </summary>
        private BelongingsRecordManaged Record;
        /// <summary>
        /// IntPtr.Zero until OnLanDomainStatusChange receives a successful login; StartMedia uses
        /// it to choose between starting now and waiting.
        /// </summary>
        private IntPtr m_DomainHandle;

        /// <summary>
        /// Pause in milliseconds, used twice by StartStreamer: once before posting settings and
        /// once before filling the record and calling PlayMedia.
        /// </summary>
        private static int TIME_CONFIG_MS = 500;

        /// <summary>
        /// m_iState moves to MEDIA_STARTED when playback is started; StartMedia resets it to
        /// MEDIA_STARTING only while no domain handle exists.
        /// </summary>
        private static int MEDIA_STARTING = 1;
        private static int MEDIA_STARTED = 2;
        private int m_iState = MEDIA_STARTING;

        private int m_iOSversion = 0;
        private uint m_ip = 0;
        private int m_port = 0;
        /// <summary>
        /// -1 marks that StartMedia has not been called yet; StartStreamer and the login handler
        /// both skip playback while it holds. Callers may pass 0, which is not the marker and still
        /// lets playback start.
        /// </summary>
        private int m_iFramerate = -1;
        private int m_iBitrate = 0;
        private int m_iAudioEnabled = 0;

        /// <summary>
        /// Values posted by SetEncoderOptimization for profile and speed; 1 matches
        /// PROFILE_BASELINE in EncoderOption.
        /// </summary>
        private static int itmProfile_baseline = 1;
        private static int itmPreset_ultrafast = 1;

        /// <summary>
        /// Divisors 2^24, 2^16 and 2^8 and the shift counts that getIPaddress uses to pull the four
        /// bytes out of a packed IPv4 value.
        /// </summary>
        private const int IPClassA = 16777216;
        private const int IPClassB = 65536;
        private const int IPClassC = 256;
        private const int ShiftIPB = 8;
        private const int ShiftIPC = 16;
        private const int ShiftIPD = 24;

        private static PeerMediaService instance;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Registers the three handlers before calling LoginDomain, so a status notification raised
        /// for that login finds them in place. Init runs before the belongings and command managers
        /// are fetched from the player.
        /// </summary>
        private PeerMediaService()
        {
            NotificationManager.AddNotification(PM_NOTIFICATION_DOMAIN_STATUS_CHANGE, new NotificationHandler(OnLanDomainStatusChange));
            NotificationManager.AddNotification(PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE, new NotificationHandler(OnJingleDomainStatusChange));
            NotificationManager.AddNotification("Notification_CheckPoints", new NotificationHandler(ConnectShowVideo));

            m_pPMPlayer = new PMPlayerManaged();
            m_pPMPlayer.Init();

            m_pBelongingsManager = m_pPMPlayer.GetBelongingsManager();
            m_pCommandManager = m_pPMPlayer.GetCommandManager();
            m_pPMPlayer.LoginDomain(LIVEDOMAIN_LAN, TestUserName, TestUserPassword, PM_NOTIFICATION_DOMAIN_STATUS_CHANGE);

            Record = new BelongingsRecordManaged();
        }

        /// <summary>
        /// Lazy creation under a lock, so two threads touching Instance for the first time share one
        /// service and sign in once.
        /// </summary>
        public static PeerMediaService Instance
        {
            get
            {
                lock (instanceLock)
                {
                    // The whole constructor, including player Init and LoginDomain, runs inside
                    // this lock, so other threads reading Instance wait until it returns.
                    if (instance == null)
                    {
                        instance = new PeerMediaService();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Stores the settings that StartStreamer reads later, possibly from the login handler.
        /// Example: a call before login with framerate 30 returns at once, and the next successful
        /// LAN login starts playback at 30 fps. After a login, the call blocks for about a second
        /// inside StartStreamer before returning.
        /// </summary>
        public void StartMedia(uint ip, int port, int iFramerate, int iBitrate, int iOSversion, int iAudioEnabled)
        {
            m_ip = ip;
            m_port = port;
            m_iFramerate = iFramerate;
            m_iBitrate = iBitrate;
            m_iOSversion = iOSversion;
            m_iAudioEnabled = iAudioEnabled;

            // Before any successful LAN login, MEDIA_STARTING lets the next one start playback in
            // OnLanDomainStatusChange. Once a login has succeeded, this call starts it itself.
            if (m_DomainHandle == IntPtr.Zero)
            {
                m_iState = MEDIA_STARTING;
            }
            else
            {
                m_iState = MEDIA_STARTED;
                StartStreamer();
            }
        }

        /// <summary>
        /// m_iState stays MEDIA_STARTED, so a later LAN login does not restart playback; a new
        /// StartMedia call after login starts it directly.
        /// </summary>
        public void StopMedia()
        {
            m_pPMPlayer.StopMedia();
        }

        /// <summary>
        /// Posts profile and speed, both 1, under the PMPlayer option-set notification, whereas
        /// SetBitrate posts to the OEM option set.
        /// </summary>
        private void SetEncoderOptimization()
        {

            Dictionary<string, Object> theData = new Dictionary<string, Object>();
            theData.Add(PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_PROFILE, itmProfile_baseline);
            theData.Add(PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_SPEED, itmPreset_ultrafast);
            NotificationManager.PostNotification(PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_PMPLAYER, theData);
            
        }

        /// <summary>
        /// Posts the boolean under the overlay blending notification with the key VALUE.
        /// </summary>
        private void SetOverlayBlending(Boolean bEnable)
        {
            Dictionary<string, Object> theData = new Dictionary<string, Object>();
            theData.Add("VALUE", bEnable);
            NotificationManager.PostNotification(PM_DESKTOP_CONFIG_OVERLAY_BLENDING, theData);
        }

        /// <summary>
        /// 0 means keep the current frame rate, and nothing is posted.
        /// PeerMediaCmdReceiver.StartMedia passes 0, so its streams use whatever rate was set
        /// before, for example by EncoderOption.setFrameRate.
        /// </summary>
        private void SetFramerate(int iFramerate)
        {
            if (iFramerate == 0)
            {
                return;
            }

            Dictionary<string, Object> theData = new Dictionary<string, Object>();
            theData.Add("VALUE", iFramerate);
            NotificationManager.PostNotification(PM_FEATURE_VIDEO_FPS, theData);
        }

        /// <summary>
        /// 0 means no change, as in SetFramerate. Otherwise it posts the bitrate with flag 0x2 to
        /// the same notification and keys that EncoderOption.ApplyEncoderOptions uses, so the two
        /// must agree on keys and flag bits.
        /// </summary>
        private void SetBitrate(int iBitrate)
        {
            if (iBitrate == 0)
            {
                return;
            }

            Dictionary<string, Object> theData = new Dictionary<string, Object>();

            uint flags = 0x0;
            flags |= 0x2; // PeerMedia:PeerMedia_FLAGS_ENCODER_BITRATE
            theData.Add(PM_FEATURE_VIDEO_BPS, iBitrate);
            theData.Add(PM_FEATURE_VIDEOENCODER_OPTION, flags);
            NotificationManager.PostNotification(PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_OEM, theData);
        }

        /// <summary>
        /// The first wait happens even when m_iFramerate is still -1, and then nothing else is
        /// done. Otherwise the settings are posted before PlayMedia, and the caller is blocked for
        /// at least 2 × TIME_CONFIG_MS = 1000 ms.
        /// </summary>
        private void StartStreamer()
        {
            System.Threading.Thread.Sleep(TIME_CONFIG_MS);

            if (m_iFramerate != -1)
            {
                SetEncoderOptimization();
                SetFramerate(m_iFramerate);
                SetBitrate(m_iBitrate);

                System.Threading.Thread.Sleep(TIME_CONFIG_MS);

                // Audio flag 0 assigns a fixed feature-options value. Any nonzero value leaves
                // m_FeatureOptions as an earlier call on this shared Record left it.
                if (m_iAudioEnabled == 0)
                {
                    Record.m_FeatureOptions = 514;
                }

                // Only reached with a nonzero handle, because StartMedia and
                // OnLanDomainStatusChange call StartStreamer only after m_DomainHandle is set.
                Record.DomainHandle = m_DomainHandle;
                Record.m_Address = getIPaddress(m_ip);
                Record.m_bValid = true;
                // The PMTable constants are cast into the record's enum types.
                Record.m_CommWay = (PeerMedia.DiscoveryWay)PeerMedia.PMTable.DISCOVERY_STATIC_LAN;
                Record.m_DeviceType = 0; //0:Desktop, 2:Tablet
                Record.m_DiscoveringState = (PeerMedia.BelongingsState)PeerMedia.PMTable.DISCOVERING_FOUND;
                Record.m_Name = "Jordan";
                Record.m_Port = m_port;
                Record.m_WantedFeature = 4; // video

                m_pPMPlayer.PlayMedia(Record);
            }
        }

        /// <summary>
        /// Reads the most significant byte as the first octet. Left-shifting a uint drops high bits
        /// and the right shift brings zeros back, so each shift pair clears the bytes above the
        /// wanted one, and division drops those below. Example 0xC0A80164: /2^24 = 192;
        /// (x&lt;&lt;8)&gt;&gt;8 = 0x00A80164, /65536 = 168; (x&lt;&lt;16)&gt;&gt;16 = 0x0164, /256
        /// = 1; (x&lt;&lt;24)&gt;&gt;24 = 100; result 192.168.1.100.
        /// </summary>
        private string getIPaddress(uint ip)
        {
            uint iPartA = ip / IPClassA;
            uint iPartB = ((ip << ShiftIPB) >> ShiftIPB) / IPClassB;
            uint iPartC = ((ip << ShiftIPC) >> ShiftIPC) / IPClassC;
            uint iPartD = (ip << ShiftIPD) >> ShiftIPD;

            return iPartA + "." + iPartB + "." + iPartC + "." + iPartD;
        }

        /// <summary>
        /// Unboxes STATE, and on success DOMAINHANDLE, from the notification data; a missing key or
        /// a boxed value of another type throws. A failed LAN login changes nothing, so an earlier
        /// StartMedia keeps waiting in MEDIA_STARTING.
        /// </summary>
        private void OnLanDomainStatusChange(Dictionary<string, Object> theData)
        {
            PMDomainStatus theState = (PMDomainStatus)theData["STATE"];
            switch (theState)
            {
                case PMDomainStatus.PMDomainStatus_SuccessLogIn:
                    {
                        // Overwritten on each successful login, so StartStreamer uses the latest
                        // handle.
                        m_DomainHandle = (IntPtr)theData["DOMAINHANDLE"];
                        // A login starts the streamer only after StartMedia has given its settings
                        // and not started it itself. Later login notifications see MEDIA_STARTED
                        // and do nothing.
                        if (m_iState == MEDIA_STARTING && m_iFramerate != -1)
                        {
                            m_iState = MEDIA_STARTED;
                            StartStreamer();
                        }
                    }
                    break;
                case PMDomainStatus.PMDomainStatus_FailureLogIn:
                    break;
                case PMDomainStatus.PMDomainStatus_DomainIsStop:
                    {
                        // A LAN domain stop halts belongings scanning; m_DomainHandle and m_iState
                        // are kept as they are.
                        m_pBelongingsManager.StopScanBelongings();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only this handler starts belongings scanning, and only on a successful login reported on
        /// its own notification.
        /// </summary>
        private void OnJingleDomainStatusChange(Dictionary<string, Object> theData)
        {
            PMDomainStatus theState = (PMDomainStatus)theData["STATE"];
            switch (theState)
            {
                case PMDomainStatus.PMDomainStatus_SuccessLogIn:
                    {
                        isLogined = true;
                        m_pBelongingsManager.StartScanBelongings();
                    }
                    break;
                case PMDomainStatus.PMDomainStatus_FailureLogIn:
                    {
                        isLogined = false;
                    }
                    break;
                case PMDomainStatus.PMDomainStatus_DomainIsStop:
                    {
                        m_pBelongingsManager.StopScanBelongings();
                    }
                    break;
            }
        }

        /// <summary>
        /// Acts only on the PMPlayerPlaying checkpoint. It reports a fixed reason code to a local
        /// pipe when no process with the name below is running; when such a process exists, nothing
        /// is sent.
        /// </summary>
        private void ConnectShowVideo(Dictionary<string, Object> theData)
        {
            PMCheckPointType checkPoint = (PMCheckPointType)theData["CHECKPOINT"];
            if (checkPoint == PMCheckPointType.PMCheckPointType_PMPlayerPlaying)
            {
                // Only the three exception types below are caught and traced. Any other, such as
                // access being denied on the pipe, leaves this handler.
                try
                {
                    System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName("ScreenShare Diagnostics");

                    if (process.Length == 0)
                    {
                        System.Diagnostics.Trace.Write("PMPlayer - Lost Connect Error via Trace!");

                        // Server name "." means the local machine. The using block disposes the
                        // pipe after the write, or when an exception is thrown.
                        using (var pipeClient = new System.IO.Pipes.NamedPipeClientStream(".", "streaming_feedback", System.IO.Pipes.PipeDirection.InOut))
                        {
                            // Connect waits at most one second for a server named
                            // streaming_feedback on this machine, then throws TimeoutException.
                            pipeClient.Connect(1000);

                            if (pipeClient.IsConnected)
                            {
                                // BitConverter gives the four bytes of the uint in machine byte
                                // order, so each message written is exactly four bytes.
                                uint nReason = (uint)PMFeedbackReason.PMFeedbackReason_CannotConnectA;

                                Byte[] bytesT = BitConverter.GetBytes(nReason);
                                System.Diagnostics.Trace.Write("Sent string length:" + bytesT.Count());

                                pipeClient.Write(bytesT, 0, bytesT.Count());
                                pipeClient.Flush();
                            }
                        }

                    }
                }
                catch (System.IO.IOException ex)
                {
                    System.Diagnostics.Trace.Write("IOException:" + ex.Message + "Restart pipe server...");
                }
                catch (System.ObjectDisposedException ex)
                {
                    System.Diagnostics.Trace.Write("ObjectDisposedException:" + ex.Message + "Restart pipe server...");
                }
                catch (System.TimeoutException ex)
                {
                    System.Diagnostics.Trace.Write("TimeoutException:" + ex.Message + "Restart pipe server...");
                }
            }
        }

        /// <summary>
        /// Posts both names only when the new value is true, using the same filter and encoder
        /// names as EncoderOption with HW_ENCODER_INTEL; false posts nothing. NewValue must be a
        /// boxed bool or the cast throws.
        /// </summary>
        private void OnMFXPropertyChanged(Object oldValue, Object NewValue)
        {
            string vsp_filter_name = VSCONFIG_DEFAULT;
            string vs_encoder_name = VSCONFIG_DEFAULT;
            Dictionary<string, Object> theData;

            bool bEnable = (bool)NewValue;
            if (bEnable)
            {
                vsp_filter_name = "VSP_Filter_IPPNV12";
                vs_encoder_name = "VideoStream_Encoder_Video_MFX264";

                theData = new Dictionary<string, Object>();
                theData.Add("VALUE", vs_encoder_name);
                NotificationManager.PostNotification(PM_VSP_CONFIG_VSVIDEOENCODER_NAME, theData);

                theData = new Dictionary<string, Object>();
                theData.Add("VALUE", vsp_filter_name);
                NotificationManager.PostNotification(PM_VSP_CONFIG_VSPFILTER_NAME, theData);
            }
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject lets other application domains call this object through a
    /// proxy. Each method reaches the shared singletons, so all callers drive the same service and
    /// encoder state.
    /// </summary>
    public class PeerMediaCmdReceiver : MarshalByRefObject
    {
        public PeerMediaCmdReceiver()
        {
            System.Console.WriteLine("Constructor called");
        }

        public string Greeting(string name)
        {
            System.Console.WriteLine("Greeting called");
            return "Hello, go " + name;
        }

        /// <summary>
        /// Reading Instance is enough to build the service, which registers its handlers and starts
        /// the LAN login; the returned object is not used.
        /// </summary>
        public void StartService()
        {
            PeerMediaService peermediaObj = PeerMediaService.Instance;
        }

        /// <summary>
        /// Passes framerate 0, bitrate 0, OS version 0 and audio 1. The zeros skip the fps and
        /// bitrate posts, audio 1 skips the feature-options assignment, and 0 is not the -1 marker,
        /// so playback does start.
        /// </summary>
        public void StartMedia(uint ip, int port)
        {
            PeerMediaService peermediaObj = PeerMediaService.Instance;
            peermediaObj.StartMedia(ip, port, 0, 0, 0, 1);
        }

        public void StopMedia()
        {
            PeerMediaService peermediaObj = PeerMediaService.Instance;
            peermediaObj.StopMedia();
        }

        /// <summary>
        /// Each of these setters returns the value passed in, which EncoderOption has stored and
        /// posted.
        /// </summary>
        public uint SetProfile(uint profile)
        {
            EncoderOption options = EncoderOption.Instance;
            return options.setProfile(profile);
        }

        public uint SetFramerate(uint iFrames)
        {
            EncoderOption options = EncoderOption.Instance;
            return options.setFrameRate(iFrames);
        }

        public uint SetBitrate(uint iBits)
        {
            EncoderOption options = EncoderOption.Instance;
            return options.setBitRate(iBits);
        }

        public uint SetHardwareEncoder(uint iHWencoder)
        {
            EncoderOption options = EncoderOption.Instance;
            return options.setHardwareEncoder(iHWencoder);
        }

        public uint SetEnableWin7Aero(uint bEnable)
        {
            EncoderOption options = EncoderOption.Instance;
            return options.setEnableWin7Aero(bEnable);
        }
    }

    /// <summary>
    /// Keeps references to both singletons, yet each method reads Instance again before use; once
    /// created, Instance on those classes returns the same object.
    /// </summary>
    public class PeerMediaManagement
    {
        private static PeerMediaManagement instance;
        private PeerMediaService peermediaObj;
        private EncoderOption options;

        private PeerMediaManagement()
        {
            peermediaObj = PeerMediaService.Instance;
            options = EncoderOption.Instance;
        }

        /// <summary>
        /// The constructor forces creation of PeerMediaService, which starts the LAN login.
        /// </summary>
        public static PeerMediaManagement Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PeerMediaManagement();
                }

                return instance;
            }
        }

        /// <summary>
        /// Forwards all six settings unchanged, so unlike PeerMediaCmdReceiver.StartMedia, the
        /// caller chooses frame rate, bitrate and audio.
        /// </summary>
        public void StartMedia(uint ip, int port, int iFramerate, int iBitrate, int iOSversion, int iAudioEnabled)
        {
            peermediaObj = PeerMediaService.Instance;
            peermediaObj.StartMedia(ip, port, iFramerate, iBitrate, iOSversion, iAudioEnabled);
        }

        public uint PeerMediaConfig_SetProfile(uint profile)
        {
            options = EncoderOption.Instance;
            return options.setProfile(profile);
        }

        public uint PeerMediaConfig_SetFramerate(uint iFrames)
        {
            options = EncoderOption.Instance;
            return options.setFrameRate(iFrames);
        }

        public uint PeerMediaConfig_SetBitrate(uint iBits)
        {
            options = EncoderOption.Instance;
            return options.setBitRate(iBits);
        }

        public uint PeerMediaConfig_SetHardwareEncoder(uint iHWencoder)
        {
            options = EncoderOption.Instance;
            return options.setHardwareEncoder(iHWencoder);
        }

        public uint PeerMediaConfig_SetEnableWin7Aero(uint bEnable)
        {
            options = EncoderOption.Instance;
            return options.setEnableWin7Aero(bEnable);
        }
    }

    /// <summary>
    /// setProfile and setBitRate repost the encoder group; setFrameRate, setHardwareEncoder and
    /// setEnableWin7Aero repost the performance group. Each post carries the current values of its
    /// whole group, not just the one changed.
    /// </summary>
    public class EncoderOption
    {
        /// <summary>
        /// Profile codes posted as the profile option; 0 means no profile entry is posted.
        /// </summary>
        private const int PROFILE_NA = 0;
        private const int PROFILE_BASELINE = 1;
        private const int PROFILE_MAIN = 2;
        private const int PROFILE_HIGH = 3;
        private const int PROFILE_HIGH10 = 4;

        /// <summary>
        /// 0 keeps the default names, and 1 selects the IPP NV12 filter and MFX264 encoder names;
        /// other values behave like 0.
        /// </summary>
        private const int HW_ENCODER_NONE = 0;
        private const int HW_ENCODER_INTEL = 1;

        private static EncoderOption instance;
        private static readonly object instanceLock = new object();
        private static string VSCONFIG_DEFAULT = "Default";
        private static string PM_VSP_CONFIG_VSVIDEOENCODER_NAME = "PM_VSP_VSVideoEncoder_Name";
        private static string PM_VSP_CONFIG_VSPFILTER_NAME = "PM_VSP_VSPFilter_Name";
        private static string DESKTOP_WIN_OPTIONS_DISABLE_AERO = "Desktop_Win_Options_DisableAero";

        private static string PM_FEATURE_VIDEO_FPS = "PM_Feature_Video_FPS";

        /// <summary>
        /// At their zero starting values, no profile, bitrate or frame rate is posted, the default
        /// encoder names are chosen, and the Aero post carries false.
        /// </summary>
        private uint eProfile = 0;
        private uint iFramerate = 0;
        private uint iBitrate = 0;
        private uint iEbableHardwareEncoder = 0;
        private Boolean bDisableWin7Aero = false;

        private EncoderOption()
        {
        }

        public static EncoderOption Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new EncoderOption();
                    }

                    return instance;
                }
            }
        }

        public uint setProfile(uint profile)
        {
            eProfile = profile;
            ApplyEncoderOptions();
            return eProfile;
        }

        public uint setFrameRate(uint iFrames)
        {
            iFramerate = iFrames;
            ApplyPerformanceOptions();
            return iFramerate;
        }

        public uint setBitRate(uint iBits)
        {
            iBitrate = iBits;
            ApplyEncoderOptions();
            return iBitrate;
        }

        public uint setHardwareEncoder(uint iHWencoder)
        {
            iEbableHardwareEncoder = iHWencoder;
            ApplyPerformanceOptions();
            return iEbableHardwareEncoder;
        }

        /// <summary>
        /// Inverts the argument: 0 stores bDisableWin7Aero = true, and any other value stores
        /// false. It returns the argument, not the stored flag. For example, setEnableWin7Aero(0)
        /// returns 0, and the post then carries VALUE true on the disable-Aero notification.
        /// </summary>
        public uint setEnableWin7Aero(uint bEnable)
        {
            if (bEnable == 0)
            {
                bDisableWin7Aero = true;
            }
            else {
                bDisableWin7Aero = false;
            }
            ApplyPerformanceOptions();
            return bEnable;
        }

        /// <summary>
        /// Builds one OEM option-set message. Example: profile 2 and bitrate 2000000 give flags
        /// 0x4000 | 0x2 = 0x4002, profile 2 and bitrate 2000000. A profile outside 1..4, such as 7,
        /// still sets 0x4000 but adds no profile entry. Flags is always added, even as 0 when
        /// neither value is set.
        /// </summary>
        private void ApplyEncoderOptions()
        {
            Dictionary<string, Object> theData = new Dictionary<string, Object>();
            uint flags = 0x0;
            NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();

            if (eProfile != 0)
            {
                Console.WriteLine("eProfile=" + eProfile);
                flags |= 0x4000;
                if (eProfile == PROFILE_BASELINE)
                {
                    theData.Add("PM_VS_VideoEncoder_Option_Profile", PROFILE_BASELINE);
                }
                else if (eProfile == PROFILE_MAIN)
                {
                    theData.Add("PM_VS_VideoEncoder_Option_Profile", PROFILE_MAIN);
                }
                else if (eProfile == PROFILE_HIGH)
                {
                    theData.Add("PM_VS_VideoEncoder_Option_Profile", PROFILE_HIGH);
                }
                else if (eProfile == PROFILE_HIGH10)
                {
                    theData.Add("PM_VS_VideoEncoder_Option_Profile", PROFILE_HIGH10);
                }
            }

            if (iBitrate != 0)
            {
                Console.WriteLine("iBitrate=" + iBitrate);
                flags |= 0x2; // PM_FLAGS_ENCODER_BITRATE
                // Convert.ToInt32 throws OverflowException above int.MaxValue, so a bitrate of
                // 3000000000 fails here before anything is posted.
                theData.Add("PM_VS_VideoEncoder_Option_BitRate", System.Convert.ToInt32(iBitrate));
            }

            theData.Add("PM_VS_VideoEncoder_Option_Flags", flags);
            const string PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_OEM = "PM_VS_VideoEncoder_OptionSet_OEM";
            notification_manager.PostNotification(PM_VS_CONFIG_VIDEOENCODER_OPTIONSET_OEM, theData);
        }

        /// <summary>
        /// Always posts the encoder name, filter name and Aero value, in that order. The frame rate
        /// is posted only when nonzero, so setting it back to 0 posts no frame rate at all.
        /// </summary>
        private void ApplyPerformanceOptions()
        {
            Dictionary<string, Object> theData;
            string vsp_filter_name = VSCONFIG_DEFAULT; 
            string vs_encoder_name = VSCONFIG_DEFAULT;
            NotificationManagerManaged notification_manager = NotificationManagerManaged.defaultNotificationManager();

            if (iEbableHardwareEncoder == HW_ENCODER_NONE)
            {
                Console.WriteLine("iEbableHardwareEncoder=" + iEbableHardwareEncoder);
                vsp_filter_name = VSCONFIG_DEFAULT;
                vs_encoder_name = VSCONFIG_DEFAULT;
            } else if (iEbableHardwareEncoder == HW_ENCODER_INTEL) {
                Console.WriteLine("iEbableHardwareEncoder=" + iEbableHardwareEncoder);
                vsp_filter_name = "VSP_Filter_IPPNV12";
                vs_encoder_name = "VideoStream_Encoder_Video_MFX264";
            }

            theData = new Dictionary<string, Object>();
            theData.Add("VALUE", vs_encoder_name);
            notification_manager.PostNotification(PM_VSP_CONFIG_VSVIDEOENCODER_NAME, theData);

            theData = new Dictionary<string, Object>();
            theData.Add("VALUE", vsp_filter_name);
            notification_manager.PostNotification(PM_VSP_CONFIG_VSPFILTER_NAME, theData);

            theData = new Dictionary<string, Object>();
            // The posted VALUE equals bDisableWin7Aero in both branches.
            if (bDisableWin7Aero == false)
            {
                Console.WriteLine("bDisableWin7Aero=" + bDisableWin7Aero);
                theData.Add("VALUE", false);
            }
            else {
                Console.WriteLine("bDisableWin7Aero=" + bDisableWin7Aero);
                theData.Add("VALUE", true);
            }
            notification_manager.PostNotification(DESKTOP_WIN_OPTIONS_DISABLE_AERO, theData);

            if (iFramerate != 0)
            {
                Console.WriteLine("iFramerate=" + iFramerate);
                theData = new Dictionary<string, Object>();
                // As with bitrate, ToInt32 throws above int.MaxValue, but here the other three
                // posts have already gone out.
                theData.Add("VALUE", System.Convert.ToInt32(iFramerate));
                notification_manager.PostNotification(PM_FEATURE_VIDEO_FPS, theData);
            }
        }
    }

}
