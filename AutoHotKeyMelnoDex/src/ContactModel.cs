/*
 * Holds one contact's display state for a bound view: its name, number, call duration text,
 * background and border colours, and forwarding text. The bound string properties raise change
 * notifications through Prism's SetProperty. Setting DND or SNR also writes ContactBackground or
 * ContactBorderBrush, so those flags change colours as a side effect. ContactCallType,
 * CallChannelState and CallDurationSeconds are plain properties with no notification. A caller
 * sets them first and then calls SetContactBackgroundInCall, which reads them to choose the
 * background.
 */
namespace AutoHotKeyMelnoDex
{
    using AutoHotKeyLibrary;
    using Prism.Mvvm;
    using System.Collections.Generic;

    public class ContactModel : BindableBase
    {
        public enum CallType
        {
            None,
            Incoming,
            Outgoing
        }

        public enum ChannelState
        {
            None,
            Ringing,
            Up
        }

        /// <summary>
        /// Width in seconds of each ringing colour band. The incoming-call bands run 0–4, 4–8 and
        /// 8–12 seconds.
        /// </summary>
        public const int CallIntervalSeconds = 4;
        /// <summary>
        /// Ringing time in seconds from which an incoming call's background stays at
        /// MaxOrangeColor. It equals three CallIntervalSeconds bands.
        /// </summary>
        public const int CallInProgressExtended = 12;
        public const string WhiteColor = "#ffffff";
        public const string MaxOrangeColor = "#ff6600";
        public const string YellowCallColor = "#ffffcc";
        public const string GreenCallColor = "#85e085";
        public const string HexColorDND = "#f3e0e0";
        public const string HexColorSNR = "#d97c7c";
        public const string HexColorContactBorder = "#aaaaaa";
        public const string HexColorWhite = "#ffffff";

        private bool _DND;
        private bool _isContactNameFirst;
        private bool _isContactNameOnly;
        private SchemaCalls.SNRMode _SNR;

        /// <summary>
        /// When both flags are true, name-first wins. With neither flag set, the number comes
        /// first. Example: for name "Desk" and number "100", name-only gives "Desk" and the default
        /// gives "100 Desk".
        /// </summary>
        public string PhoneAndName
        {
            get
            {
                return _isContactNameFirst
                    ? Name + " " + PhoneNumber
                    : _isContactNameOnly
                        ? Name
                        : PhoneNumber + " " + Name;
            }
        }

        /// <summary>
        /// Unlike PhoneAndName, name-only still shows both parts here, name first, so the tooltip
        /// keeps the number.
        /// </summary>
        public string ToolTipLabel
        {
            get
            {
                return (_isContactNameFirst || _isContactNameOnly)
                    ? Name + " " + PhoneNumber
                    : PhoneNumber + " " + Name;
            }
        }

        /// <summary>
        /// The two flags can only be set here. PhoneAndName and ToolTipLabel read them and never
        /// raise a change notification, so a different display order needs new instances.
        /// </summary>
        public ContactModel(bool isContactNameFirst, bool isContactNameOnly)
        {
            _isContactNameFirst = isContactNameFirst;
            _isContactNameOnly = isContactNameOnly;
        }

        public string Name { get; set; } = string.Empty;

        public string PhoneNumber { get; set; } = string.Empty;

        public string Extension { get; set; } = string.Empty;

        private string _contactBackground = WhiteColor;
        private string _contactBorderBrush = HexColorContactBorder;
        private string _callingContent = string.Empty;
        private string _forwardNumber = string.Empty;
        private string _callDuration = string.Empty;
        private HashSet<string> _autoTabNames = new HashSet<string>();

        /// <summary>
        /// Assigning null stores a new empty set, so the getter never returns null.
        /// </summary>
        public HashSet<string> AutoTabNames
        {
            get { return _autoTabNames; }
            set { if (value == null) _autoTabNames = new HashSet<string>(); else _autoTabNames = value; }
        }

        /// <summary>
        /// Seconds used by SetIncomingCallTypeBackground to pick a band. CallDuration holds the
        /// matching display text.
        /// </summary>
        public int CallDurationSeconds { get; set; }

        public string ContactBorderBrush
        {
            get
            {
                return _contactBorderBrush;
            }
            set
            {
                SetProperty(ref _contactBorderBrush, value);
            }
        }

        /// <summary>
        /// The background is written before _DND. Setting false resets the background to white even
        /// if a call colour was showing.
        /// </summary>
        public bool DND
        {
            get
            {
                return _DND;
            }
            set
            {
                if (value)
                    ContactBackground = HexColorDND;
                else
                    ContactBackground = WhiteColor;
                _DND = value;
            }
        }

        /// <summary>
        /// Any mode other than Inactive gets the SNR border colour. Inactive restores the default
        /// border.
        /// </summary>
        public SchemaCalls.SNRMode SNR
        {
            get
            {
                return _SNR;
            }
            set
            {
                if (value == SchemaCalls.SNRMode.Inactive)
                    ContactBorderBrush = HexColorContactBorder;
                else
                    ContactBorderBrush = HexColorSNR;
                _SNR = value;
            }
        }

        public CallType ContactCallType { get; set; }

        public ChannelState CallChannelState { get; set; }

        public string ContactBackground
        {
            get
            {
                return _contactBackground;
            }
            set
            {
                SetProperty(ref _contactBackground, value);
            }
        }

        public string CallingContent
        {
            get
            {
                return _callingContent;
            }
            set
            {
                SetProperty(ref _callingContent, value);
            }
        }

        public string ForwardNumber
        {
            get
            {
                return _forwardNumber;
            }
            set
            {
                SetProperty(ref _forwardNumber, value);
            }
        }

        public string CallDuration
        {
            get
            {
                return _callDuration;
            }
            set
            {
                SetProperty(ref _callDuration, value);
            }
        }

        // Contact background settings depends of:
        // - is there call
        // - the call type (outgoing or incoming)
        // - the call state (ringing - not answered call or up (picked up))
        public void SetContactBackgroundInCall()
        {
            // An incoming call whose channel state is neither Ringing nor Up matches neither
            // check, so the background stays as it was.
            switch (ContactCallType)
            {
                case CallType.None:

                    ContactBackground = WhiteColor;
                    break;

                case CallType.Outgoing:

                    ContactBackground = GreenCallColor;
                    break;

                case CallType.Incoming:

                    if (CallChannelState == ChannelState.Ringing)
                    {
                        SetIncomingCallTypeBackground();
                    }
                    if (CallChannelState == ChannelState.Up)
                    {
                        ContactBackground = GreenCallColor;
                    }
                    break;

                default:
                    ContactBackground = WhiteColor;
                    break;
            }
        }

        /// <summary>
        /// Example: 6 seconds fails the first check and the 0–4 band, then matches 4–8 and sets the
        /// light orange colour. 12 or more returns early with MaxOrangeColor. A negative value
        /// matches no band and leaves the background unchanged.
        /// </summary>
        private void SetIncomingCallTypeBackground()
        {
            if (CallDurationSeconds >= CallInProgressExtended)
            {
                ContactBackground = MaxOrangeColor;
                return;
            }
            if (CallDurationSeconds >= 0 && CallDurationSeconds < CallIntervalSeconds)//0-4sec yellow
            {
                ContactBackground = YellowCallColor;
            }
            if (CallDurationSeconds >= CallIntervalSeconds && CallDurationSeconds < (CallIntervalSeconds * 2))//4-8sec light orange
            {
                ContactBackground = "#ffc299"; 
            }
            if (CallDurationSeconds >= (CallIntervalSeconds * 2) && CallDurationSeconds < CallInProgressExtended)//8-12sec dark orange
            {
                ContactBackground = "#ffa366"; 
            }
        }
    }
}
