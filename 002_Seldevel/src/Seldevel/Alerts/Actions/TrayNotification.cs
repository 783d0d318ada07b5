/*
 * Client-side alert action that shows alert state in the system tray through two host-supplied
 * delegates, one that turns the tray icon red or back and one that shows a popup. PerformAction
 * acts only when didChange is true. On Multiple it may turn the icon red and pop up a message
 * rendered from PopupMessageTemplate; on Single it may restore the icon. _hasRegisteredRedIcon
 * records whether this action last turned the icon red, so PerformStop can undo it. Both delegates
 * must be assigned before any action, test or stop reaches them, since they are invoked without a
 * null check.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Xml.XPath;
using Annotations;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using Environment = System.Environment;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public partial class TrayNotification : AlertAction
    {
        private Boolean _ChangeIconRed;
        private Boolean _ShouldPopupMessage;
        private String _PopupMessageTemplate;
        /// <summary>
        /// Set to true when this action turns the icon red and to false when it restores it;
        /// PerformStop reads it so a red icon is never left behind after stopping.
        /// </summary>
        private bool _hasRegisteredRedIcon;
        private PerformTrayNotificationDelegate _PerformTrayNotification;
        private PerformTrayIconChangeDelegate _PerformTrayIconChange;

        public override String TypeID
        {
            get
            {
                return _t15100;
            }
        }

        public override String TypeName
        {
            get
            {
                return _t151;
            }
        }

        public override Boolean ClientSide
        {
            get
            {
                return true;
            }
        }

        [Setting(DefaultValue = "true", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public Boolean ChangeIconRed
        {
            get
            {
                return _ChangeIconRed;
            }

            set
            {
                _ChangeIconRed = value;
            }
        }

        [Setting(DefaultValue = "true", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public Boolean ShouldPopupMessage
        {
            get
            {
                return _ShouldPopupMessage;
            }

            set
            {
                _ShouldPopupMessage = value;
            }
        }

        [Setting(DefaultValue = "Alert on {{Host.PreferredName}}", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public String PopupMessageTemplate
        {
            get
            {
                return _PopupMessageTemplate;
            }

            set
            {
                _PopupMessageTemplate = value;
            }
        }

        [MetaSettingIgnore]
        public PerformTrayNotificationDelegate PerformTrayNotification
        {
            get
            {
                return _PerformTrayNotification;
            }

            set
            {
                _PerformTrayNotification = value;
            }
        }

        [MetaSettingIgnore]
        public PerformTrayIconChangeDelegate PerformTrayIconChange
        {
            get
            {
                return _PerformTrayIconChange;
            }

            set
            {
                _PerformTrayIconChange = value;
            }
        }

        public TrayNotification()
        {
            StateTrigger = ConditionStateTrigger.AlwaysNotifyAction;
        }

        public override void PerformAction(AlertRepeatMode state, Boolean didChange, ITraceEventArgs traceEventArgs)
        {
            // Only a transition into Multiple raises the tray alert; repeated Multiple calls with
            // didChange false do nothing, so the popup appears once per transition.
            if (state == AlertRepeatMode.Multiple && didChange)
            {
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = true;
                    PerformTrayIconChange(true);
                }

                if (ShouldPopupMessage)
                {
                    var alertMessage = CreateAlertMessage();
                    var alertTitle = "Alert: " + Alert.Name;
                    // ChangeIconRed is passed as showRedIcon, so the popup's styling follows the
                    // same setting as the icon change above.
                    SendTrayNotification(alertTitle, alertMessage, ChangeIconRed);
                }
            }
            else if(state == AlertRepeatMode.Single && didChange)
            {
                // If ChangeIconRed was switched off after the icon went red, the icon is not
                // restored here; the flag stays true and PerformStop restores it later.
                if (ChangeIconRed)
                {
                    _hasRegisteredRedIcon = false;
                    PerformTrayIconChange(false);
                }
            }
        }

        private void SendTrayNotification(String title, String message, bool showRedIcon)
        {
            PerformTrayNotification(title, message, showRedIcon);
        }

        private String CreateAlertMessage()
        {
            // Both extra RenderTemplate arguments are null here, while WebRestCall's throttled
            // path passes a data source it built itself.
            return RenderTemplate(PopupMessageTemplate, null, null);
        }

        /// <summary>
        /// Picks the message by precedence: with the popup enabled, the rendered template;
        /// otherwise, with the red icon enabled, a fixed success text; otherwise the default test
        /// text. It always invokes the notification delegate, even when both settings are off, but
        /// never calls the icon-change delegate, and it returns a one-property JSON string.
        /// </summary>
        public override String PerformTestAlert()
        {
            var json = new JObject();

            var title = "Alert: <Alert Name>";
            var message = "MagHub traynotification test";

            if (ShouldPopupMessage)
            {
                message = CreateAlertMessage();
            }
            else if (ChangeIconRed)
            {
                message = "TrayNotification success, red icon should appear";
            }

            SendTrayNotification(title, message, ChangeIconRed);

            json[_t902] = _t1072005;

            return json.ToString();
        }

        protected override void PerformStart()
        {
        }

        /// <summary>
        /// Restores the icon only if this action's last change turned it red, which leaves an icon
        /// owned by other state untouched.
        /// </summary>
        protected override void PerformStop()
        {
            if (_hasRegisteredRedIcon)
            {
                PerformTrayIconChange(false);
            }
        }

        /// <summary>
        /// Records a result description only, without touching either delegate.
        /// </summary>
        public override void StubPerformAction(AlertRepeatMode state, Boolean didChange, ITraceEventArgs traceEventArgs)
        {
            LastPerformResultDescription = _t2053;
        }

        /// <summary>
        /// Signatures the host implements: makeRed true turns the icon red and false restores it;
        /// showRedIcon tells the popup whether red-icon mode is on.
        /// </summary>
        public delegate void PerformTrayIconChangeDelegate(bool makeRed);
        public delegate void PerformTrayNotificationDelegate(String title, String message, Boolean showRedIcon);
    }
}
