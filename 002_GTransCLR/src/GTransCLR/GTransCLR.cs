/*
 * Defines the managed model objects for geodetic data: a two-part identifier, a base object
 * carrying name, description, checksum, EPSG code and identifier, and derived coordinate operator,
 * ellipsoid and reference system types. Most setters follow one pattern: skip when the value is
 * unchanged, refuse through ThrowIfLocked when locked, assign, then raise PropertyChanged through
 * OnPropertyChanged. OnPropertyChanged checks the lock again for every property name except
 * IsLocked, so IsLocked is the one notifying property that can still change on a locked object.
 * Deep copies go through GTransObjectJsonConverter.DeepCopy, and Clone makes a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace GTransCLR
{
    public class GTransCLRException : Exception
    {
    }

    /// <summary>
    /// A 128-bit identifier held as two 64-bit halves. The parameterless constructor gives the
    /// all-zero value, which IsUninitialized reports.
    /// </summary>
    public class Uuid
    {
        private long _lower;
        private long _higher;

        public Uuid(long lower, long higher)
        {
            _lower = lower;
            _higher = higher;
        }

        public Uuid()
        {
            _lower = 0;
            _higher = 0;
        }

        public long Lower { get => _lower; set => _lower = value; }
        public long Higher { get => _higher; set => _higher = value; }

        public bool IsUninitialized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                int num;
                // True only when both halves are zero. For example (0, 5) counts as initialized,
                // and so does (5, 0).
                if (_lower == 0L && _higher == 0L)
                {
                    num = 1;
                }
                else
                {
                    num = 0;
                }
                return (byte)num != 0;
            }
        }
    }

    /// <summary>
    /// Base of the model types. Its setters and OnPropertyChanged enforce the lock, and its JSON
    /// form comes from the converter named in the attribute.
    /// </summary>
    [JsonConverter(typeof(GTransObjectJsonConverter))]
    public class GTransObject : INotifyPropertyChanged, ICloneable
    {
        private string _name;
        private string _decription;
        private string _checksum;
        private string _displayName;
        private bool _isLocked;
        private int? _epsg;
        private Uuid _uuid;

        /// <summary>
        /// IsLocked is assigned last because every earlier setter checks the lock, so an object
        /// created with isLocked true still receives its values. DisplayName starts as a copy of
        /// name. An argument equal to the field's default, such as a null name or a null EPSG code,
        /// raises no event because the setter skips unchanged values.
        /// </summary>
        public GTransObject(string name, string description, string checksum, [MarshalAs(UnmanagedType.U1)] bool isLocked, int? epsg, Uuid uudid)
        {
            Name = name;
            Description = description;
            Checksum = checksum;
            DisplayName = name;
            UUID = uudid;
            Epsg = epsg;
            IsLocked = isLocked;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        [SpecialName]
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot lead to a call through null.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(sender, e);
            }
        }

        public string Name { get => _name; set { if (_name != value) { ThrowIfLocked(); _name = value; OnPropertyChanged("Name"); } } }

        public string Description { get => _decription; set { if (_decription != value) { ThrowIfLocked(); _decription = value; OnPropertyChanged("Description"); } } }

        public string Checksum { get => _checksum; set { if (_checksum != value) { ThrowIfLocked(); _checksum = value; OnPropertyChanged("Checksum"); } } }

        public string DisplayName { get => _displayName; set { if (_displayName != value) { ThrowIfLocked(); _displayName = value; OnPropertyChanged("DisplayName"); } } }

        public bool IsLocked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return _isLocked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Neither this setter nor OnPropertyChanged checks the lock for the name IsLocked,
                // so setting false here is the only way to make a locked object editable again.
                if (_isLocked != value)
                {
                    _isLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>
        /// Equals on the nullable treats null to null as unchanged, and null to a number, or the
        /// reverse, as a change.
        /// </summary>
        public int? Epsg { get => _epsg; set { if (!_epsg.Equals(value)) { ThrowIfLocked(); _epsg = value; OnPropertyChanged("Epsg"); } } }

        /// <summary>
        /// This compares references because Uuid does not override equality, so a new Uuid with the
        /// same two halves still counts as a change and raises the event.
        /// </summary>
        public Uuid UUID { get => _uuid; set { if (_uuid != value) { ThrowIfLocked(); _uuid = value; OnPropertyChanged("UUID"); } } }

        public virtual object Clone()
        {
            // A shallow copy. The clone shares the Uuid and any referenced objects, and it keeps
            // the current PropertyChanged subscribers because the event's backing field is copied
            // too.
            return MemberwiseClone();
        }

        /// <summary>
        /// A deep copy, locks included, that an edit can work on while the original stays as it
        /// is.
        /// </summary>
        public GTransObject Copy()
        {
            return GTransObjectJsonConverter.DeepCopy(this, true);
        }

        public void OnPropertyChanged(string info)
        {
            // Every setter reaches this after assigning, so for any name other than IsLocked a
            // locked object throws here instead of notifying.
            if (info != "IsLocked")
            {
                ThrowIfLocked();
            }
            raise_PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Refuses a change while the object is locked. Setters call it before they assign, so a
        /// locked object keeps its values.
        /// </summary>
        protected void ThrowIfLocked()
        {
            if (_isLocked)
            {
                throw new Exception("Can not modify a locked object!");
            }
        }
    }

    public class CoordinateOperator : GTransObject
    {
        /// <summary>
        /// A public field with no lock check and no change notification. The constructor leaves it
        /// null.
        /// </summary>
        public CoordinateConversion Parent;

        public CoordinateOperator(string name, string description, string checksum, [MarshalAs(UnmanagedType.U1)] bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
            Parent = null;
        }
    }

    public class CoordinateOperatorMetaData : CoordinateOperator
    {
        private string _className;

        public CoordinateOperatorMetaData(string name, string description, string checksum, [MarshalAs(UnmanagedType.U1)] bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {
        }

        /// <summary>
        /// A plain property: unlike the inherited ones, it has no lock check and raises no event.
        /// </summary>
        public string ClassName { get => _className; set => _className = value; }

        private string _originalName;

        /// <summary>
        /// The name of the stored conversion this operator stands for.
        /// </summary>
        public string OriginalName { get => _originalName; set => _originalName = value; }
    }

    public class Ellipsoid : GTransObject
    {
        /// <summary>
        /// _a backs both SemiMajorAxis and A, so a change through either one shows in the other.
        /// </summary>
        private double _a;
        private double _fInverse;

        public Ellipsoid(string name, string description, string checksum, [MarshalAs(UnmanagedType.U1)] bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {

        }

        public double SemiMajorAxis { get => _a; set { if (_a != value) { ThrowIfLocked(); _a = value; OnPropertyChanged("SemiMajorAxis"); } } }

        public double FInverse { get => _fInverse; set { if (_fInverse != value) { ThrowIfLocked(); _fInverse = value; OnPropertyChanged("FInverse"); } } }

        /// <summary>
        /// The semi-major axis, the same value as SemiMajorAxis.
        /// </summary>
        [JsonIgnore]
        public double A { get => _a; set { if (_a != value) { _a = value; OnPropertyChanged("A"); OnPropertyChanged("SemiMajorAxis"); } } }
    }

    public class ReferenceSystem : GTransObject
    {
        private Ellipsoid _ellipsoid;
        private bool _staticReferenceSystem;
        private double _epoch;

        public ReferenceSystem(string name, string description, string checksum, [MarshalAs(UnmanagedType.U1)] bool isLocked, int? epsg, Uuid uuid)
            : base(name, description, checksum, isLocked, epsg, uuid)
        {

        }

        /// <summary>
        /// This compares references, so assigning a different Ellipsoid instance with the same
        /// values still counts as a change.
        /// </summary>
        public Ellipsoid Ellipsoid { get => _ellipsoid; set { if (_ellipsoid != value) { ThrowIfLocked(); _ellipsoid = value; OnPropertyChanged("Ellipsoid"); } } }

        public bool StaticReferenceSystem
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get => _staticReferenceSystem;

            [param: MarshalAs(UnmanagedType.U1)]
            set { if (_staticReferenceSystem != value) { ThrowIfLocked(); _staticReferenceSystem = value; OnPropertyChanged("StaticReferenceSystem"); } }
        }

        /// <summary>
        /// A NaN epoch never compares equal to itself, so assigning NaN again passes the check and
        /// raises the event each time.
        /// </summary>
        public double Epoch { get => _epoch; set { if (_epoch != value) { ThrowIfLocked(); _epoch = value; OnPropertyChanged("Epoch"); } } }
    }
}
