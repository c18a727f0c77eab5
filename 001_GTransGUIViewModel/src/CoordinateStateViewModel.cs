/*
 * Wraps a CoordinateState domain object for binding. It exposes the coordinate type, height type
 * and units as view-model enums, which are cast by number to and from the domain enums.
 * Latitude/longitude and polar types are offered the angle unit list, and the other defined types
 * the distance list. Changing the type swaps the offered list and replaces a unit that the new
 * list lacks. Heights always use the distance list. Static factories build default states, and the
 * string indexer reports type messages while the object is editable.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GTransCLR;
using System.ComponentModel;
using Mapsui.Geometries;
using System.Text;

namespace GTransGUI.ViewModel
{
    public class CoordinateStateViewModel : GTransObjectViewModel
    {

        #region Fields
        private readonly Dictionary<string, string> _coordinates;
        /// <summary>
        /// Units offered for angle-based coordinate types, set once in the constructor. String is
        /// in both this list and the distance list, so a String unit survives a switch between
        /// angle and distance types.
        /// </summary>
        private readonly UnitNameEnum[] _angles;
        /// <summary>
        /// Units offered for distance-based coordinate types and, through CurrentHeightUnitList,
        /// for every height.
        /// </summary>
        private readonly UnitNameEnum[] _distances;
        /// <summary>
        /// Holds one of the two arrays above by reference, so the setter's reference comparison
        /// raises a change only when the list really switches; it stays null until a defined
        /// coordinate type is seen.
        /// </summary>
        private UnitNameEnum[] _currentCoordinateUnitList;
        #endregion

        #region Enums
        /// <summary>
        /// The properties below convert between this enum and the domain height type by cast, which
        /// keeps the number, so each member's value must match the domain member it stands for.
        /// </summary>
        [System.ComponentModel.TypeConverterAttribute(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum HeightTypeEnum
        {
            [BindingEnums.LocalizedDescription("UndefinedHeight", typeof(Properties.ResourceKeys))]
            UndefinedHeight = 0,
            [BindingEnums.LocalizedDescription("OrthoHeight", typeof(Properties.ResourceKeys))]
            OrthoHeight = 1,
            [BindingEnums.LocalizedDescription("NormalHeight", typeof(Properties.ResourceKeys))]
            NormalHeight = 2,
            [BindingEnums.LocalizedDescription("EllipsoidHeight", typeof(Properties.ResourceKeys))]
            EllipsoidHeight = 3,
            [BindingEnums.LocalizedDescription("InTransformationHeight", typeof(Properties.ResourceKeys))]
            InTransformationHeight = 4
        };
        /// <summary>
        /// Converted by cast to and from the domain coordinate type, so the numeric values must
        /// line up with it.
        /// </summary>
        [System.ComponentModel.TypeConverterAttribute(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum CoordinateTypeEnum
        {
            [BindingEnums.LocalizedDescription("UndefinedCoordinate", typeof(Properties.ResourceKeys))]
            UndefinedCoordinate = 0,
            [BindingEnums.LocalizedDescription("PlaneCoordinate", typeof(Properties.ResourceKeys))]
            PlaneCoordinate = 1,
            [BindingEnums.LocalizedDescription("LatitudeLongitudeCoordinate", typeof(Properties.ResourceKeys))]
            LatitudeLongitudeCoordinate = 2,
            [BindingEnums.LocalizedDescription("CartesianCoordinate", typeof(Properties.ResourceKeys))]
            CartesianCoordinate = 3,
            [BindingEnums.LocalizedDescription("PolarCoordinate", typeof(Properties.ResourceKeys))]
            PolarCoordinate = 4,
            [BindingEnums.LocalizedDescription("InTransformationCoordinate", typeof(Properties.ResourceKeys))]
            InTransformationCoordinate = 5
        };

        /// <summary>
        /// Cast by number to and from the domain unit enum in the unit properties and in the
        /// Contains check of the CoordinateType setter, so the numbers here must match it.
        /// </summary>
        [System.ComponentModel.TypeConverterAttribute(typeof(BindingEnums.EnumDescriptionTypeConverter))]
        public enum UnitNameEnum
        {
            [BindingEnums.LocalizedDescription("Meter", typeof(Properties.ResourceKeys))]
            Meter = 0,
            [BindingEnums.LocalizedDescription("Decimeter", typeof(Properties.ResourceKeys))]
            Decimeter = 1,
            [BindingEnums.LocalizedDescription("Centimeter", typeof(Properties.ResourceKeys))]
            Centimeter = 2,
            [BindingEnums.LocalizedDescription("Millimeter", typeof(Properties.ResourceKeys))]
            Millimeter = 3,
            [BindingEnums.LocalizedDescription("Micrometer", typeof(Properties.ResourceKeys))]
            Micrometer = 4,
            [BindingEnums.LocalizedDescription("Inches", typeof(Properties.ResourceKeys))]
            Inches = 5,
            [BindingEnums.LocalizedDescription("Feet", typeof(Properties.ResourceKeys))]
            Feet = 6,
            [BindingEnums.LocalizedDescription("Yard", typeof(Properties.ResourceKeys))]
            Yard = 7,
            [BindingEnums.LocalizedDescription("Kilometer", typeof(Properties.ResourceKeys))]
            Kilometer = 8,
            [BindingEnums.LocalizedDescription("Miles", typeof(Properties.ResourceKeys))]
            Miles = 9,
            [BindingEnums.LocalizedDescription("DecimalDegrees", typeof(Properties.ResourceKeys))]
            DecimalDegrees = 10,
            [BindingEnums.LocalizedDescription("Radians", typeof(Properties.ResourceKeys))]
            Radians = 11,
            [BindingEnums.LocalizedDescription("Gon", typeof(Properties.ResourceKeys))]
            Gon = 12,
            [BindingEnums.LocalizedDescription("String", typeof(Properties.ResourceKeys))]
            String = 13
        };

        public enum UnitTypeEnum
        {
            Distance,
            Angle
        };

        #endregion

        #region InternalClass
        class CoordinateUnit
        {
            public UnitNameEnum Name;
            public string DisplayName;
            public CoordinateTypeEnum Type;
        }

        class HeighteUnit
        {
            public UnitNameEnum Name;
            public string DisplayName;
            public CoordinateTypeEnum Type;
        }
        #endregion

        #region Constructor
        public CoordinateStateViewModel(GTransViewModelService viewModelService, CoordinateState coordinateState)
            : base(viewModelService, coordinateState)
        {
            _angles = new UnitNameEnum[] { UnitNameEnum.DecimalDegrees, UnitNameEnum.Radians, UnitNameEnum.Gon, UnitNameEnum.String };
            _distances = new UnitNameEnum[] { UnitNameEnum.Meter, UnitNameEnum.Decimeter, UnitNameEnum.Centimeter, UnitNameEnum.Millimeter,
                UnitNameEnum.Micrometer, UnitNameEnum.Inches, UnitNameEnum.Feet, UnitNameEnum.Yard, UnitNameEnum.Kilometer, UnitNameEnum.Miles, UnitNameEnum.String };
            // Runs after both arrays are filled. For a defined type with no unit it also writes a
            // default unit into the domain state, so merely constructing this view model can
            // change the wrapped object.
            SetCoordinateUnitList();
        }
        #endregion

        #region Public Properities
        /// <summary>
        /// Example: going from PlaneCoordinate with Feet to LatitudeLongitudeCoordinate picks
        /// _angles; Feet is not in it, so the unit becomes a new DecimalDegrees unit. Going from
        /// PlaneCoordinate with String to PolarCoordinate keeps String, which both lists share.
        /// </summary>
        public CoordinateTypeEnum CoordinateType
        {
            get { return (CoordinateTypeEnum)CoordinateState.CoordinateType; }
            set
            {
                if (CoordinateType != value)
                {
                    CoordinateState.CoordinateType = (CoordinateState.CoordinateTypeEnum)value;
                    // A unit of the old type that the new type's list lacks gives way to the new
                    // type's default unit.
                    UnitNameEnum[] units = value == CoordinateTypeEnum.LatitudeLongitudeCoordinate || value == CoordinateTypeEnum.PolarCoordinate ? _angles : _distances;
                    // HasCoordinateType already sees the new type because the state was written
                    // first. Switching to Undefined or InTransformation leaves the old unit in
                    // place, since those types have no default unit.
                    if (HasCoordinateType && CoordinateState.CoordinateUnit != null && !units.Contains((UnitNameEnum)CoordinateState.CoordinateUnit.Name))
                    {
                        CoordinateState.CoordinateUnit = MakeDefaultUnit(CoordinateState.CoordinateType);
                    }
                    SetCoordinateUnitList();
                }
            }


        }

        /// <summary>
        /// Brings the offered unit list and the unit name in line with the current coordinate type,
        /// then announces the type-related properties. For Undefined or InTransformation only the
        /// notifications happen, so the previous list stays bound.
        /// </summary>
        private void SetCoordinateUnitList()
        {
            if (HasCoordinateType)
            {
                // A unit is created only when missing. A unit kept from an earlier type is reused
                // when the new type's list has it; the CoordinateType setter replaces it otherwise.
                if (CoordinateState.CoordinateUnit == null)
                {
                    // MakeDefaultUnit returns a unit for each of the four types HasCoordinateType
                    // admits, so the state has a unit after this block.
                    CoordinateState.Unit unit = MakeDefaultUnit(CoordinateState.CoordinateType);
                    CoordinateState.CoordinateUnit = unit;
                    CoordinateUnitName = (UnitNameEnum)unit.Name;
                }

                if (CoordinateState.CoordinateType == CoordinateState.CoordinateTypeEnum.LatitudeLongitudeCoordinate ||
                    CoordinateState.CoordinateType == CoordinateState.CoordinateTypeEnum.PolarCoordinate)
                {
                    CurrentCoordinateUnitList = _angles;
                    if (CoordinateState.CoordinateUnit == null)
                    {
                        CoordinateUnitName = UnitNameEnum.DecimalDegrees;
                    }
                    else
                    {
                        CoordinateUnitName = (UnitNameEnum)CoordinateState.CoordinateUnit.Name;
                    }
                }
                else
                {
                    CurrentCoordinateUnitList = _distances;
                    if (CoordinateState.CoordinateUnit == null)
                    {
                        CoordinateUnitName = UnitNameEnum.Meter;
                    }
                    else
                    {
                        CoordinateUnitName = (UnitNameEnum)CoordinateState.CoordinateUnit.Name;
                    }
                }
            }
            // Raised even when the type is undefined, so bindings for HasCoordinateType and
            // IsHeightTypeVisible refresh after any type change.
            OnPropertyChanged("CoordinateType", true);
            OnPropertyChanged("HasCoordinateType", true);
            OnPropertyChanged("IsHeightTypeVisible", true);
        }


        public UnitNameEnum[] CurrentCoordinateUnitList
        {
            get { return _currentCoordinateUnitList; }
            set
            {
                if (_currentCoordinateUnitList != value)
                {
                    _currentCoordinateUnitList = value;
                    OnPropertyChanged("CurrentCoordinateUnitList", true);
                }
            }
        }

        /// <summary>
        /// Heights are offered distance units whatever the coordinate type.
        /// </summary>
        public UnitNameEnum[] CurrentHeightUnitList
        {
            get { return _distances; }
        }

        /// <summary>
        /// True only for Plane, LatitudeLongitude, Cartesian and Polar, the types that have a unit
        /// list and a default unit.
        /// </summary>
        public bool HasCoordinateType
        {
            get { return CoordinateType != CoordinateTypeEnum.InTransformationCoordinate && CoordinateType != CoordinateTypeEnum.UndefinedCoordinate; }
        }
        #endregion

        #region Default Creator
        /// <summary>
        /// Plane and Cartesian start in meters as distances, LatitudeLongitude and Polar in decimal
        /// degrees as angles. Any other type gets null, which callers store as the unit.
        /// </summary>
        private static GTransCLR.CoordinateState.Unit MakeDefaultUnit(CoordinateState.CoordinateTypeEnum coordinateType)
        {
            switch (coordinateType)
            {
                case CoordinateState.CoordinateTypeEnum.PlaneCoordinate:
                    return new CoordinateState.Unit() { Name = CoordinateState.UnitNameEnum.Meter, Type = CoordinateState.UnitTypeEnum.Distance };
                case CoordinateState.CoordinateTypeEnum.CartesianCoordinate:
                    return new CoordinateState.Unit() { Name = CoordinateState.UnitNameEnum.Meter, Type = CoordinateState.UnitTypeEnum.Distance };
                case CoordinateState.CoordinateTypeEnum.LatitudeLongitudeCoordinate:
                    return new CoordinateState.Unit() { Name = CoordinateState.UnitNameEnum.DecimalDegrees, Type = CoordinateState.UnitTypeEnum.Angle };
                case CoordinateState.CoordinateTypeEnum.PolarCoordinate:
                    return new CoordinateState.Unit() { Name = CoordinateState.UnitNameEnum.DecimalDegrees, Type = CoordinateState.UnitTypeEnum.Angle };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a new domain state for the given type with its default coordinate unit. Height
        /// type and height unit are left as the constructor sets them, and for Undefined or
        /// InTransformation the unit is null.
        /// </summary>
        public static CoordinateState MakeDefaultState(CoordinateTypeEnum coordinateType)
        {
            return new CoordinateState("", false, new Uuid(0, 0)) { CoordinateType = (CoordinateState.CoordinateTypeEnum)coordinateType, CoordinateUnit = MakeDefaultUnit((CoordinateState.CoordinateTypeEnum)coordinateType) };
        }

        /// <summary>
        /// Like the one-argument overload, but it also sets the height type and always gives a
        /// meter distance height unit, whatever the height type.
        /// </summary>
        public static CoordinateState MakeDefaultState(CoordinateTypeEnum coordinateType, HeightTypeEnum heightType)
        {
            return new CoordinateState("", false, new Uuid(0, 0)) { CoordinateType = (CoordinateState.CoordinateTypeEnum)coordinateType,
                CoordinateUnit = MakeDefaultUnit((CoordinateState.CoordinateTypeEnum)coordinateType), HeightType = (CoordinateState.HeightTypeEnum)heightType, HeightUnit = new CoordinateState.Unit() { Name = CoordinateState.UnitNameEnum.Meter, Type = CoordinateState.UnitTypeEnum.Distance } };
        }
        #endregion

        #region Height
        /// <summary>
        /// Changing the height type also notifies HasHeightType and IsHeightTypeVisible, which both
        /// derive from it.
        /// </summary>
        public HeightTypeEnum HeightType
        {
            get { return (HeightTypeEnum)CoordinateState.HeightType; }
            set
            {
                if (HeightType != value)
                {
                    CoordinateState.HeightType = (CoordinateState.HeightTypeEnum)value;
                    OnPropertyChanged("HeightType", true);
                    OnPropertyChanged("HasHeightType", true);
                    OnPropertyChanged("IsHeightTypeVisible", true);
                }
            }
        }

        public bool HasHeightType
        {
            get { return HeightType != HeightTypeEnum.InTransformationHeight && HeightType != HeightTypeEnum.UndefinedHeight; }
        }

        /// <summary>
        /// Parsed as (editable and the type is LatitudeLongitude, Plane or Polar) or HasHeightType.
        /// Example: a read-only Cartesian state with OrthoHeight is visible through HasHeightType,
        /// while an editable Cartesian state with UndefinedHeight is not.
        /// </summary>
        public bool IsHeightTypeVisible
        {
            get { return !ViewModelService.IsReadOnly && (CoordinateType == CoordinateTypeEnum.LatitudeLongitudeCoordinate || CoordinateType == CoordinateTypeEnum.PlaneCoordinate
                || CoordinateType == CoordinateTypeEnum.PolarCoordinate) || HasHeightType; }
        }
        #endregion Height

        #region Unit
        /// <summary>
        /// Reads the name from the state's unit object, so the state must have a coordinate unit.
        /// The setter changes that object's Name in place rather than replacing the unit.
        /// </summary>
        public UnitNameEnum CoordinateUnitName
        {
            get { return (UnitNameEnum)CoordinateState.CoordinateUnit.Name; }
            set
            {
                if (CoordinateUnitName != value)
                {
                    CoordinateState.CoordinateUnit.Name = (CoordinateState.UnitNameEnum)value;
                    OnPropertyChanged("CoordinateUnitName", true);
                }
            }
        }

        public UnitNameEnum HeightUnitName
        {
            // The same in-place rule applies to the height unit, which needs
            // CoordinateState.HeightUnit to exist, as the two-argument MakeDefaultState provides.
            get { return (UnitNameEnum)CoordinateState.HeightUnit.Name; }
            set
            {
                if (HeightUnitName != value)
                {
                    CoordinateState.HeightUnit.Name = (CoordinateState.UnitNameEnum)value;
                    OnPropertyChanged("HeightUnitName", true);
                }
            }
        }
        #endregion

        public override bool IsReadOnly { get { return base.IsReadOnly; } }

        /// <summary>
        /// Null when the wrapped object is not a CoordinateState, because of the as cast.
        /// </summary>
        public CoordinateState CoordinateState
        {
            get { return base.GTransObject as CoordinateState; }
        }

        public string ClassName
        {
            get
            {
                return "CoordinateState";
            }
        }

        public override bool HasUniqueName
        {
            // Defers to the parent; a state with no parent reports false.
            get { return Parent == null ? false : Parent.HasUniqueName; }
        }

        // Check if a value has been set for CoordinateType.
        private bool ValidCoordinateType(CoordinateTypeEnum type)
        {
            // Valid if a value has been set.
            return type == CoordinateTypeEnum.UndefinedCoordinate || type == CoordinateTypeEnum.InTransformationCoordinate ? false : true;
        }

        // Check that HeightType is not left to the transformation.
        private bool ValidHeightType(HeightTypeEnum type)
        {
            // Valid unless given by the transformation.
            return type == HeightTypeEnum.InTransformationHeight ? false : true;
        }


        /// <summary>
        /// A null or empty name checks both types, and a specific name checks only that one.
        /// Messages are joined by newlines with the last newline removed, and null means no error.
        /// Nothing is reported while read-only. Example: an editable state with UndefinedCoordinate
        /// and InTransformationHeight yields both messages, while UndefinedHeight alone passes.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // Validate the CoordinateType property:    PropertyName = "CoordinateType" or null.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "CoordinateType")
                {
                    if (!IsReadOnly)
                    {
                        if (!ValidCoordinateType(CoordinateType))
                            sb.Append(Properties.Resource.CreateEnterValidCoordinateType + "\n");
                    }
                }

                // Validate the HeightType property:    PropertyName = "HeightType" or null.
                if (string.IsNullOrEmpty(propertyName) || propertyName == "HeightType")
                {
                    if (!IsReadOnly)
                    {
                        if (!ValidHeightType(HeightType))
                            sb.Append(Properties.Resource.CreateEnterValidHeightType + "\n");
                    }
                }

                // Return list of errors or null.
                return (sb.Length == 0 ? null : sb.Remove(sb.Length - 1, 1).ToString());
            }
        }
    }
}
