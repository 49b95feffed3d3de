/*
 * Keeps app-wide state in static members and persists connection settings. CPGlobals holds the
 * active order id, customer, plants library, settings object and network service for any code to
 * read, and setting ActiveOrderId raises ActiveOrderChanged so listeners can react. Beep and Click
 * give audible feedback, the first through a lazily created tone generator and the second through
 * the current activity's content view. CPSettings reads and writes its connection values through
 * the Plugin.Settings key/value store on each access, while app name, device, database location
 * and license fields live in static memory and are lost when the process ends.
 */
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using NorviRio;
using Plugin.CurrentActivity;
using ScanOrders.PlantsLib;
using System;
using System.Collections.Generic;
using static Android.Content.Context;

namespace ScanOrders
{
    public static class CPGlobals
    {        
        public const string AppName = "TPORDR";

        /// <summary>
        /// Starts at zero until an order id is assigned.
        /// </summary>
        private static int _activeOrderId;

        private static CPSettings _settings;
                
        private static CpNetService _server;

        private static ToneGenerator _tg;

        /// <summary>
        /// Raised with a null sender and empty args after every assignment to ActiveOrderId, even
        /// when the new value equals the old one.
        /// </summary>
        public static event EventHandler ActiveOrderChanged;

        private static void OnOrderChanged()
        {
            // Skips raising when nobody has subscribed, since invoking a null delegate would
            // throw.
            if (ActiveOrderChanged != null)
                ActiveOrderChanged(null, new EventArgs());
        }

        public static CPlantsLib PlantsLib { get; set; }

        public static string Customer { get; set; }

        public static int ActiveOrderId
        {
            get
            {
                return _activeOrderId;
            }

            set
            {
                // The field is written before the event fires, so handlers that read ActiveOrderId
                // see the new value.
                _activeOrderId = value;
                OnOrderChanged();         
            }
        }

        public static CPSettings Settings
        {
            get
            {
                return _settings;
            }

            set
            {
                _settings = value;
            }
        }

        public static CpNetService CPServer
        {
            get
            {
                return _server;
            }

            set
            {
                _server = value;
            }
        }


        /// <summary>
        /// The tone generator is created on the first call, on the notification stream at volume
        /// 100, and reused on later calls; each call then plays a 200 ms acknowledgement tone.
        /// </summary>
        public static void Beep()
        {
            if (_tg == null)
                _tg = new ToneGenerator(Stream.Notification, 100);

            if (_tg != null)
                _tg.StartTone(Tone.PropAck, 200);           
        }

        public static void Click()
        {
            // Requires a current activity with a content view, since the click sound is played
            // through that root view.
            CrossCurrentActivity.Current.Activity.FindViewById<View>(Android.Resource.Id.Content).PlaySoundEffect(SoundEffects.Click);
        }
    }

    public class CPSettings : ICPConnectSettings
    {
        /// <summary>
        /// Every property getter and setter below goes through this store, so values survive
        /// restarts and all instances see the same data.
        /// </summary>
        private static Plugin.Settings.Abstractions.ISettings AppSettings => Plugin.Settings.CrossSettings.Current;

        /// <summary>
        /// Static, so a value set through any instance is seen by every instance.
        /// </summary>
        private static string _appname;

        #region Setting Constants
        private const string ServerAddressKey = "ServerAddress";
        private const string ServerPortKey = "ServerPort";
        private const string DatabaseNameKey = "DatabaseName";
        private const string UsernameKey = "Username";
        private const string PasswordKey = "Password";
        private const string RepIdKey = "RepId";
        private const string VolumeTypeKey = "VolumeType";
        private const string ReportRunnerKey = "ReportRunnerPath";

        /// <summary>
        /// Getters return these when a key has never been written, so the empty strings leave
        /// IsSetup false on a fresh install.
        /// </summary>
        private static readonly string ServerAddressDefault = string.Empty;
        private static readonly int ServerPortDefault = 6315;
        private static readonly string DatabaseNameDefault = string.Empty;
        private static readonly string UsernameDefault = string.Empty;
        private static readonly string PasswordDefault = string.Empty;
        private static readonly string RepIdDefault = string.Empty;
        private static readonly int VolumeTypeDefault = 1;
        private static readonly string ReportRunnerDefault = "c:/fenlalio/bin/ReportRunner.exe";
        #endregion

        public string AppName { get => _appname; set => _appname = value; }

        public bool IsSetup
        {
            get
            {
                // RepId, VolumeType and ReportRunnerPath are not checked; with the defaults, the
                // empty address alone makes this false, while the default port of 6315 already
                // passes.
                return ((ServerAddress != "" && ServerPort > 0 && DatabaseName != "" && Username != "" && Password != ""));
            }
        }

        /// <summary>
        /// These static fields are kept only in memory, so they must be set again after each
        /// process start.
        /// </summary>
        private static string _deviceid;
        private static string _devicename;

        private static string _databaselocation;

        private static LicenseState _licensestate;
        public LicenseState MobLicenseState { get => _licensestate; set => _licensestate = value; }

        public string ServerAddress
        {
            // Each getter falls back to its default when the key is absent, and each setter writes
            // straight to the store.
            get => AppSettings.GetValueOrDefault(ServerAddressKey, ServerAddressDefault); 
            set => AppSettings.AddOrUpdateValue(ServerAddressKey, value);
        }

        public int ServerPort
        {
            get => AppSettings.GetValueOrDefault(ServerPortKey, ServerPortDefault);
            set => AppSettings.AddOrUpdateValue(ServerPortKey, value);
        }

        public string DatabaseName
        {
            get => AppSettings.GetValueOrDefault(DatabaseNameKey, DatabaseNameDefault);
            set => AppSettings.AddOrUpdateValue(DatabaseNameKey, value);
        }

        public string Username
        {
            get => AppSettings.GetValueOrDefault(UsernameKey, UsernameDefault);
            set => AppSettings.AddOrUpdateValue(UsernameKey, value);
        }

        public string Password
        {
            get => AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault);
            set => AppSettings.AddOrUpdateValue(PasswordKey, value);
        }

        public string RepId
        {
            get => AppSettings.GetValueOrDefault(RepIdKey, RepIdDefault);
            set => AppSettings.AddOrUpdateValue(RepIdKey, value);
        }

        public int VolumeType
        {
            get => AppSettings.GetValueOrDefault(VolumeTypeKey, VolumeTypeDefault);
            set => AppSettings.AddOrUpdateValue(VolumeTypeKey, value);
        }

        public string ReportRunnerPath
        {
            get => AppSettings.GetValueOrDefault(ReportRunnerKey, ReportRunnerDefault);
            set => AppSettings.AddOrUpdateValue(ReportRunnerKey, value);
        }

        public string DeviceName { get => _devicename; set => _devicename = value; }
        public string DeviceId { get => _deviceid; set => _deviceid = value; }

        public string DatabaseLocation { get => _databaselocation; set => _databaselocation = value; }
    }

}
