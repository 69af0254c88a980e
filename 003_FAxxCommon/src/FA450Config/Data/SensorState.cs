/*
 * Holds one named sensor condition and derives its OK flag from a status word. SetState tests the
 * word against StateMask and stores the result in State, which is the only property here that
 * raises a change notification.
 */
using MvvmFoundation.Wpf;

namespace FA450Config.Data
{
    public class SensorState : ObservableObject
    {
        private string _Name;
        private bool _State;
        private uint _StateMask;

        public SensorState() { }

        public SensorState(string name, bool state, uint mask)
        {
            _Name = name;
            _State = state;
            StateMask = mask;
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// True, when sensor is OK, otherwise False (error or warning)
        /// </summary>
        public bool State
        {
            get { return _State; }
            set
            {
                _State = value;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// The Bit Mask defining the error to this state
        /// </summary>
        public uint StateMask
        {
            get { return _StateMask; }
            set { _StateMask = value; }
        }

        /// <summary>
        /// Any bit shared by state and the mask marks the sensor as not OK. For example, mask 0x04
        /// with state 0x06 gives 0x04, so false, while state 0x02 gives 0, so true. A mask of 0
        /// always yields true.
        /// </summary>
        public bool SetState(uint state)
        {
            if ((state & _StateMask) > 0)
            {
                State = false;
            }
            else
            {
                State = true;
            }
            return _State;
        }
    }

}
