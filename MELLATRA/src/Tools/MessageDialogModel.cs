/*
 * Carries the content and look of a message dialog: text, title, size, icon and button set. A
 * change notification is raised by property name whenever a value actually changes.
 * BootLoaderManager and FirmwareDownloader fill Title, Text, IconType and ButtonType in an object
 * initializer and pass the model to MessageDialogManager.Show.
 */
using System;
using System.Windows;
using MELLATRA.Util;


namespace MELLATRA.Tools
{
    public class MessageDialogModel : ViewModelBase
    {
        private string  _text;
        private string _title;
        private double _height;
        private double _width;
        /// <summary>
        /// Stored apart from IconType: setting IconType to Error leaves HasIcon false unless
        /// HasIcon is set too.
        /// </summary>
        private bool _hasIcon;
        private MessageDialogIconEnum _iconType;
        private MessageDialogButtonEnum _buttonType;

        /// <summary>
        /// Defaults give an empty dialog 200 wide and 120 high, with no icon and a single OK
        /// button, so a caller sets only what differs.
        /// </summary>
        public MessageDialogModel()
        {
            _text = "";
            _title = "";
            _height = 120;
            _width = 200;
            _hasIcon = false;
            _iconType = MessageDialogIconEnum.None;
            _buttonType = MessageDialogButtonEnum.OK;
        }

        public String Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text == value) return;
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        public String Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Doubles are compared with ==, so setting NaN raises a notification every time,
                // since NaN never equals itself.
                if (_height == value) return;
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width == value) return;
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public bool HasIcon
        {
            get
            {
                return _hasIcon;
            }
            set
            {
                if (_hasIcon == value) return;
                _hasIcon = value;
                RaisePropertyChanged("HasIcon");
            }
        }

        public MessageDialogIconEnum IconType
        {
            get
            {
                return _iconType;
            }
            set
            {
                if (_iconType == value) return;
                _iconType = value;
                RaisePropertyChanged("IconType");
            }
        }

        public MessageDialogButtonEnum ButtonType
        {
            get
            {
                return _buttonType;
            }
            set
            {
                if (_buttonType == value) return;
                _buttonType = value;
                RaisePropertyChanged("ButtonType");
            }
        }
    }
}
