/*
 * Exposes one row of a four-column character table to data binding. Each call picks a row m and
 * copies the ASCII.List entries at m, m+32, m+64 and m+96 into the Character and Byte properties;
 * the extended half adds 128 to each index. PropertyChanged is raised for each property that
 * actually changed. For m outside 0–31, the call either reads entries from another block or, once
 * an index is negative or passes 255, throws ArgumentOutOfRangeException.
 */
using System.ComponentModel;

namespace CalculatorLibrary
{
    public class ASCIIViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing fields hold null and 0 until the first Set call fills them.
        /// </summary>
        private string _character0, _character1, _character2, _character3;
        private byte _byte0, _byte1, _byte2, _byte3;

        public string Character0
        {
            get { return _character0; }
            set
            {
                // String != compares contents, so assigning an equal string raises no event.
                // Calling a Set method twice with the same m therefore notifies nothing the second
                // time.
                if (value != this._character0)
                {
                    this._character0 = value;
                    this.NotifyPropertyChanged("Character0");
                }
            }
        }

        public string Character1
        {
            get { return _character1; }
            set
            {
                if (value != this._character1)
                {
                    this._character1 = value;
                    this.NotifyPropertyChanged("Character1");
                }
            }
        }

        public string Character2
        {
            get { return _character2; }
            set
            {
                if (value != this._character2)
                {
                    this._character2 = value;
                    this.NotifyPropertyChanged("Character2");
                }
            }
        }

        public string Character3
        {
            get { return _character3; }
            set
            {
                if (value != this._character3)
                {
                    this._character3 = value;
                    this.NotifyPropertyChanged("Character3");
                }
            }
        }

        public byte Byte0
        {
            get { return _byte0; }
            set
            {
                if (value != this._byte0)
                {
                    this._byte0 = value;
                    this.NotifyPropertyChanged("Byte0");
                }
            }
        }

        public byte Byte1
        {
            get { return _byte1; }
            set
            {
                if (value != this._byte1)
                {
                    this._byte1 = value;
                    this.NotifyPropertyChanged("Byte1");
                }
            }
        }

        public byte Byte2
        {
            get { return _byte2; }
            set
            {
                if (value != this._byte2)
                {
                    this._byte2 = value;
                    this.NotifyPropertyChanged("Byte2");
                }
            }
        }

        public byte Byte3
        {
            get { return _byte3; }
            set
            {
                if (value != this._byte3)
                {
                    this._byte3 = value;
                    this.NotifyPropertyChanged("Byte3");
                }
            }
        }

        /// <summary>
        /// Does the same as SetStandard: both fill the row from the lower 128 entries.
        /// </summary>
        public void CreateCollection(int m)
        {
            this.SetASCIIKeysStandard(m);
        }

        public void SetStandard(int m)
        {
            this.SetASCIIKeysStandard(m);
        }

        public void SetExtended(int m)
        {
            this.SetASCIIKeysExtended(m);
        }

        /// <summary>
        /// Valid rows are 0–31; m = 31 reads 31, 63, 95 and 127. Characters are assigned before
        /// Bytes, so listeners receive all Character notifications first.
        /// </summary>
        private void SetASCIIKeysStandard(int m)
        {
            this.Character0 = ASCII.List[m].Character;
            this.Character1 = ASCII.List[m + 32].Character;
            this.Character2 = ASCII.List[m + 64].Character;
            this.Character3 = ASCII.List[m + 96].Character;

            this.Byte0 = ASCII.List[m].Byte;
            this.Byte1 = ASCII.List[m + 32].Byte;
            this.Byte2 = ASCII.List[m + 64].Byte;
            this.Byte3 = ASCII.List[m + 96].Byte;
        }

        /// <summary>
        /// Uses the same layout shifted by 128. For example, m = 0 reads 128, 160, 192 and 224, m =
        /// 31 ends at 255, and m = 32 throws on index 256.
        /// </summary>
        private void SetASCIIKeysExtended(int m)
        {
            this.Character0 = ASCII.List[m + 128].Character;
            this.Character1 = ASCII.List[m + 32 + 128].Character;
            this.Character2 = ASCII.List[m + 64 + 128].Character;
            this.Character3 = ASCII.List[m + 96 + 128].Character;

            this.Byte0 = ASCII.List[m + 128].Byte;
            this.Byte1 = ASCII.List[m + 32 + 128].Byte;
            this.Byte2 = ASCII.List[m + 64 + 128].Byte;
            this.Byte3 = ASCII.List[m + 96 + 128].Byte;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing happens. The name passed must match
        /// the property name exactly, or bindings will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
