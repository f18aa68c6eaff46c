/*
 * Represents one trace entry as eight bindable string properties: id, timestamp, CBus, device,
 * address, bytes per access, access and data. Values are stored as given, with no parsing or
 * checks, and each setter raises a change notification only when the value actually differs.
 */
using MELLATRA.Util;

using MELLATRA.Common;

namespace MELLATRA.Models
{
    public class TraceModel: ViewModelBase
    {
        private string _id;
        private string _timestamp;
        private string _cBus;
        private string _device;
        private string _address;
        private string _bytesPerAccess;
        private string _access;
        private string _data;

        public TraceModel()
        {
            // Every field starts as an empty string rather than null, so a binding shows blank
            // text before the first assignment.
            _id = "";
            _timestamp = "";
            _cBus = "";
            _device = "";
            _address = "";
            _bytesPerAccess = "";
            _access = "";
            _data = "";
        }     

        public string Id
        {
            get { return _id; }
            set
            {
                // Same-value assignments return before notifying; every property in this class
                // repeats this check, so setting a row to what it already holds causes no refresh.
                if (_id == value) return;
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

         public string Timestamp
        {
            get { return _timestamp; }
            set
            {
                if (_timestamp == value) return;
                _timestamp = value;
                RaisePropertyChanged("Timestamp");
            }
        }


        public string CBus
        {
            get { return _cBus; }
            set
            {
                if (_cBus == value) return;
                _cBus = value;
                RaisePropertyChanged("CBus");
            }
        }

        public string Device
        {
            get { return _device; }
            set
            {
                if (_device == value) return;
                _device = value;
                RaisePropertyChanged("Device");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (_address == value) return;
                _address = value;
                RaisePropertyChanged("Address");
            }
        }

        public string BytesPerAccess
        {
            get { return _bytesPerAccess; }
            set
            {
                if (_bytesPerAccess == value) return;
                _bytesPerAccess = value;
                RaisePropertyChanged("BytesPerAccess");
            }
        }

        public string Access
        {
            get { return _access; }
            set
            {
                if (_access == value) return;
                _access = value;
                RaisePropertyChanged("Access");
            }
        }

        public string Data
        {
            get { return _data; }
            set
            {
                // Like the others, this uses string equality, which is case-sensitive, so a change
                // only in case or whitespace still counts as a change and notifies.
                if (_data == value) return;
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
    }
}
