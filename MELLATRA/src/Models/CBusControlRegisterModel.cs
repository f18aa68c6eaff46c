/*
 * Describes one row of a register list: an enabled flag, a name, a hex address, an access type,
 * hex data and a delay. Every new instance takes its id from a shared static counter. The Address
 * and Data setters silently refuse text that is not hex, keeping the old value and raising no
 * notification. The other setters accept any value and notify only when it differs from the
 * current one.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MELLATRA.Models
{
    public class CBusControlRegisterModel : Util.ViewModelBase
    {
        /// <summary>
        /// Shared by all instances and incremented once per construction. Assigning Id afterwards
        /// leaves the counter as it is, so ids are unique only among counter-numbered instances.
        /// </summary>
        public static int cntId = 0;

        private int _id;
        private bool _enable;
        private string  _registerName;
        private string  _address;
        private CBusRegisterTypeEnum _type;
        private string  _data;
        private uint    _delay;


        public CBusControlRegisterModel()
        {
            _id             = cntId++;
            _enable         = true;
            _registerName   = "";
            _address        = "";
            _type           = CBusRegisterTypeEnum.WRITE8;
            _data           = "";
            _delay          = 0;
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value) return;
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                if (_enable == value) return;
                _enable = value;
                RaisePropertyChanged("Enable");
            }
        }

        public string RegisterName
        {
            get
            {
                return _registerName;
            }
            set
            {
                if (_registerName == value) return;
                _registerName = value;
                RaisePropertyChanged("RegisterName");
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                if (_address == value) return;
                // Runs after the equality test, so a rejected value never reaches the field. The
                // empty string fails the hex pattern, so an address cannot be cleared through this
                // setter. A null value makes Regex.IsMatch throw.
                if (IsHex(value) == false) return;
                _address = value;
                RaisePropertyChanged("Address");
            }
        }

        public CBusRegisterTypeEnum Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type == value) return;
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                if (_data == value) return;
                if (IsHex(value) == false) return;
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public uint Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                if (_delay == value) return;
                _delay = value;
                RaisePropertyChanged("Delay");
            }
        }


        /// <summary>
        /// \A and \Z anchor the whole string, and + needs at least one digit. So "1A" and "ff00"
        /// pass, while "0x1A", "1 A" and "" fail. \Z also lets a single trailing newline through.
        /// </summary>
        private bool IsHex(string v)
        {
            // Vérifie que la chaine ne contient que des hexa
            return Regex.IsMatch(v, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// Char.IsDigit also accepts non-ASCII Unicode digits. An empty string returns true because
        /// All has no element to reject.
        /// </summary>
        private bool IsNum(string v)
        {
            // Vérifie que la chaine contient uniquement des chiffres
            return v.ToCharArray().All(Char.IsDigit);
        }
    }
}
