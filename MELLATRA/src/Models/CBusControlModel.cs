/*
 * Holds the address, data and size a user enters for one CBus write request and one CBus read
 * request, raising a change notification by property name whenever a value actually changes. The
 * write and read halves share no state. Each size setter drives only its own maximum data length:
 * 4 when the size is 1 and 2 for any other size, so a bound input field can cap how many
 * characters of data it accepts. Setting a value equal to the current one does nothing and raises
 * no notification.
 */
namespace MELLATRA.Models
{
    public class CBusControlModel : Util.ViewModelBase
    {
        private int     _cBusWriteSize;
        private string  _cBusWriteAddress;
        private string  _cBusWriteData;
        /// <summary>
        /// Starts at 2, the length ChangeWriteDataSize gives for the starting size of 0, so the two
        /// agree before any size is set.
        /// </summary>
        int _cBusWriteDataMaxLength;
        private int     _cBusReadSize;
        private string  _cBusReadAddress;
        private string  _cBusReadData;
        int _cBusReadDataMaxLength;

        /// <summary>
        /// All strings start empty rather than null, so bindings and equality checks see "" until
        /// the user types.
        /// </summary>
        public CBusControlModel()
        {
            _cBusWriteSize              = 0;
            _cBusWriteAddress           = "";
            _cBusWriteData              = "";
            _cBusWriteDataMaxLength     = 2;
            _cBusReadSize               = 0;
            _cBusReadAddress            = "";
            _cBusReadData               = "";
            _cBusReadDataMaxLength      = 2;
        }

        public int CBusWriteSize
        {
            get
            {
                return _cBusWriteSize;
            }
            set
            {
                // The size notification goes out before ChangeWriteDataSize runs. Listeners see
                // the new size first, then the new maximum length only if it changed.
                if (_cBusWriteSize == value) return;
                _cBusWriteSize = value;
                RaisePropertyChanged("CBusWriteSize");
                ChangeWriteDataSize();
            }
        }

        public string CBusWriteAddress
        {
            get
            {
                return _cBusWriteAddress;
            }
            set
            {
                if (_cBusWriteAddress == value) return;
                _cBusWriteAddress = value;
                RaisePropertyChanged("CBusWriteAddress");
            }
        }

        public string CBusWriteData
        {
            get
            {
                return _cBusWriteData;
            }
            set
            {
                if (_cBusWriteData == value) return;
                _cBusWriteData = value;
                RaisePropertyChanged("CBusWriteData");
            }
        }

        public int CBusWriteDataMaxLength
        {
            get
            {
                return _cBusWriteDataMaxLength;
            }
            set
            {
                if (_cBusWriteDataMaxLength == value) return;
                _cBusWriteDataMaxLength = value;
                RaisePropertyChanged("CBusWriteDataMaxLength");
            }
        }

        public int CBusReadSize
        {
            get
            {
                return _cBusReadSize;
            }
            set
            {
                if (_cBusReadSize == value) return;
                _cBusReadSize = value;
                RaisePropertyChanged("CBusReadSize");
                ChangeReadDataSize();
            }
        }

        public string CBusReadAddress
        {
            get
            {
                return _cBusReadAddress;
            }
            set
            {
                if (_cBusReadAddress == value) return;
                _cBusReadAddress = value;
                RaisePropertyChanged("CBusReadAddress");
            }
        }

        public string CBusReadData
        {
            get
            {
                return _cBusReadData;
            }
            set
            {
                if (_cBusReadData == value) return;
                _cBusReadData = value;
                RaisePropertyChanged("CBusReadData");
            }
        }

        public int CBusReadDataMaxLength
        {
            get
            {
                return _cBusReadDataMaxLength;
            }
            set
            {
                if (_cBusReadDataMaxLength == value) return;
                _cBusReadDataMaxLength = value;
                RaisePropertyChanged("CBusReadDataMaxLength");
            }
        }


        /// <summary>
        /// Maps the write size onto the data length. Going from 0 to 1 moves the maximum from 2 to
        /// 4, and going from 1 to 2 moves it back to 2. Going from 0 to 2 leaves it at 2, so no
        /// second notification fires. Lowering the maximum does not shorten data already stored in
        /// CBusWriteData.
        /// </summary>
        private void ChangeWriteDataSize()
        {
            if (CBusWriteSize == 1)
            {
                CBusWriteDataMaxLength = 4;
            }
            else
            {
                CBusWriteDataMaxLength = 2;
            }
        }

        /// <summary>
        /// Same rule as ChangeWriteDataSize, applied only to the read size and
        /// CBusReadDataMaxLength.
        /// </summary>
        private void ChangeReadDataSize()
        {
            if (CBusReadSize == 1)
            {
                CBusReadDataMaxLength = 4;
            }
            else
            {
                CBusReadDataMaxLength = 2;
            }
        }
    }
}
