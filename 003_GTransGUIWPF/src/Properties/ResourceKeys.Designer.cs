namespace Properties
{
    /// <summary>
    /// Strongly typed access to the localised interface texts.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class ResourceKeys
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal ResourceKeys()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Properties.ResourceKeys", typeof(ResourceKeys).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static string Get(string key)
        {
            return ResourceManager.GetString(key, resourceCulture);
        }

        public static string About => Get("About");
        public static string ActiveCoordinateConversion => Get("ActiveCoordinateConversion");
        public static string Add => Get("Add");
        public static string AddHeight => Get("AddHeight");
        public static string AddHeightTitle => Get("AddHeightTitle");
        public static string AdvancedSelection => Get("AdvancedSelection");
        public static string Affine => Get("Affine");
        public static string AffinityUnitDeg => Get("AffinityUnitDeg");
        public static string AllChains => Get("AllChains");
        public static string BackgroundMap => Get("BackgroundMap");
        public static string BestChain => Get("BestChain");
        public static string Cancel => Get("Cancel");
        public static string CartesianConversion => Get("CartesianConversion");
        public static string CentralMeridian => Get("CentralMeridian");
        public static string ClearAll => Get("ClearAll");
        public static string ClearSelected => Get("ClearSelected");
        public static string Close => Get("Close");
        public static string Color => Get("Color");
        public static string ColumnVisibility => Get("ColumnVisibility");
        public static string Computer => Get("Computer");
        public static string Container => Get("Container");
        public static string ContainingString => Get("ContainingString");
        public static string ControlPanel => Get("ControlPanel");
        public static string ConversionFromValidators => Get("ConversionFromValidators");
        public static string ConversionOperators => Get("ConversionOperators");
        public static string ConversionToValidators => Get("ConversionToValidators");
        public static string ConversionValidators => Get("ConversionValidators");
        public static string CoordinateContainerList => Get("CoordinateContainerList");
        public static string CoordinateConversion => Get("CoordinateConversion");
        public static string CoordinateConversionFromDatabase => Get("CoordinateConversionFromDatabase");
        public static string CoordinateConversionName => Get("CoordinateConversionName");
        public static string CoordinateConversionShort => Get("CoordinateConversionShort");
        public static string CoordinateName => Get("CoordinateName");
        public static string CoordinateOperators => Get("CoordinateOperators");
        public static string CoordinateReferenceSystem => Get("CoordinateReferenceSystem");
        public static string Coordinates => Get("Coordinates");
        public static string CoordinateSystem => Get("CoordinateSystem");
        public static string CoordinateSystemShort => Get("CoordinateSystemShort");
        public static string CoordinateType => Get("CoordinateType");
        public static string Copy => Get("Copy");
        public static string CouldNotTransform => Get("CouldNotTransform");
        public static string Create => Get("Create");
        public static string CreateReport => Get("CreateReport");
        public static string CreateReportToolTip => Get("CreateReportToolTip");
        public static string Database => Get("Database");
        public static string Delete => Get("Delete");
        public static string Delta => Get("Delta");
        public static string Description => Get("Description");
        public static string Details => Get("Details");
        public static string Dimension => Get("Dimension");
        public static string DiscardChanges => Get("DiscardChanges");
        public static string DivisionConstant => Get("DivisionConstant");
        public static string Dynamic => Get("Dynamic");
        public static string EarthRadiusUnit => Get("EarthRadiusUnit");
        public static string Edit => Get("Edit");
        public static string Ellipsoid => Get("Ellipsoid");
        public static string Enabled => Get("Enabled");
        public static string Epoch => Get("Epoch");
        public static string EpochIn => Get("EpochIn");
        public static string EpochOut => Get("EpochOut");
        public static string EpsgCode => Get("EpsgCode");
        public static string Error => Get("Error");
        public static string Errors => Get("Errors");
        public static string Estimation2D => Get("Estimation2D");
        public static string EstimationSelectFromToolTip => Get("EstimationSelectFromToolTip");
        public static string EstimationSelectToToolTip => Get("EstimationSelectToToolTip");
        public static string EstimationWorkspace => Get("EstimationWorkspace");
        public static string Export => Get("Export");
        public static string ExportCoordinates => Get("ExportCoordinates");
        public static string ExportFlags => Get("ExportFlags");
        public static string ExportIds => Get("ExportIds");
        public static string ExportSelectedCoordinates => Get("ExportSelectedCoordinates");
        public static string ExportWithFullPrecision => Get("ExportWithFullPrecision");
        public static string ExportWithFullPrecisionToolTip => Get("ExportWithFullPrecisionToolTip");
        public static string Extent => Get("Extent");
        public static string ExtentValidator => Get("ExtentValidator");
        public static string FalseEasting => Get("FalseEasting");
        public static string FalseNorthing => Get("FalseNorthing");
        public static string FileFormat => Get("FileFormat");
        public static string FileFormatOptions => Get("FileFormatOptions");
        public static string FileList => Get("FileList");
        public static string Filename => Get("Filename");
        public static string Flag => Get("Flag");
        public static string ForcedHeight => Get("ForcedHeight");
        public static string ForcedHeightToolTip => Get("ForcedHeightToolTip");
        public static string FromCoordinates => Get("FromCoordinates");
        public static string FromCoordinateSystem => Get("FromCoordinateSystem");
        public static string FromFile => Get("FromFile");
        public static string FromHeight => Get("FromHeight");
        public static string FromState => Get("FromState");
        public static string GaussProjection => Get("GaussProjection");
        public static string GeoidModel => Get("GeoidModel");
        public static string GroupContainers => Get("GroupContainers");
        public static string Height => Get("Height");
        public static string HeightConversion => Get("HeightConversion");
        public static string HeightName => Get("HeightName");
        public static string HeightReferenceSystem => Get("HeightReferenceSystem");
        public static string HeightType => Get("HeightType");
        public static string Helmert => Get("Helmert");
        public static string Id => Get("Id");
        public static string Identity => Get("Identity");
        public static string ImageBackgroundMap => Get("ImageBackgroundMap");
        public static string ImageFile => Get("ImageFile");
        public static string ImportCoordinates => Get("ImportCoordinates");
        public static string ImportTfFromCoordPart => Get("ImportTfFromCoordPart");
        public static string ImportTfFromHeightPart => Get("ImportTfFromHeightPart");
        public static string ImportTfTitle => Get("ImportTfTitle");
        public static string ImportTfToCoordPart => Get("ImportTfToCoordPart");
        public static string ImportTfToHeightPart => Get("ImportTfToHeightPart");
        public static string InclinedPlane => Get("InclinedPlane");
        public static string InData => Get("InData");
        public static string Index => Get("Index");
        public static string Information => Get("Information");
        public static string Input => Get("Input");
        public static string InterpolationMethod => Get("InterpolationMethod");
        public static string Inverse => Get("Inverse");
        public static string InverseParameter => Get("InverseParameter");
        public static string Key => Get("Key");
        public static string LambertProjection => Get("LambertProjection");
        public static string LatitudeOfOrigin => Get("LatitudeOfOrigin");
        public static string LayersName => Get("LayersName");
        public static string Load => Get("Load");
        public static string LocalOrigo3DUnit => Get("LocalOrigo3DUnit");
        public static string LocalSystem => Get("LocalSystem");
        public static string Lock => Get("Lock");
        public static string LuaCode => Get("LuaCode");
        public static string LuaOperator => Get("LuaOperator");
        public static string LuaOutput => Get("LuaOutput");
        public static string MainSkin => Get("MainSkin");
        public static string Manipulation => Get("Manipulation");
        public static string Map => Get("Map");
        public static string MapName => Get("MapName");
        public static string MapsAddImage => Get("MapsAddImage");
        public static string MapsAddPredefined => Get("MapsAddPredefined");
        public static string MapsAddWMS => Get("MapsAddWMS");
        public static string MapsCoordinateSystem => Get("MapsCoordinateSystem");
        public static string MapSettings => Get("MapSettings");
        public static string MapsManageTitle => Get("MapsManageTitle");
        public static string MapsNumber => Get("MapsNumber");
        public static string MapsPredefined => Get("MapsPredefined");
        public static string MapsPredefinedBackgroundMaps => Get("MapsPredefinedBackgroundMaps");
        public static string MapTransparency => Get("MapTransparency");
        public static string Matched => Get("Matched");
        public static string MatchingMethod => Get("MatchingMethod");
        public static string Maximum => Get("Maximum");
        public static string MenuApplication => Get("MenuApplication");
        public static string MenuApplicationMaps => Get("MenuApplicationMaps");
        public static string MenuDatabase => Get("MenuDatabase");
        public static string MenuDatabaseClear => Get("MenuDatabaseClear");
        public static string MenuDatabaseCoordinateSystems => Get("MenuDatabaseCoordinateSystems");
        public static string MenuDatabaseCreate => Get("MenuDatabaseCreate");
        public static string MenuDatabaseEllipsoids => Get("MenuDatabaseEllipsoids");
        public static string MenuDatabaseGeoids => Get("MenuDatabaseGeoids");
        public static string MenuDatabaseImport => Get("MenuDatabaseImport");
        public static string MenuDatabaseImportTF => Get("MenuDatabaseImportTF");
        public static string MenuDatabaseOpen => Get("MenuDatabaseOpen");
        public static string MenuDatabaseReferenceSystems => Get("MenuDatabaseReferenceSystems");
        public static string MenuFile => Get("MenuFile");
        public static string MenuFileClose => Get("MenuFileClose");
        public static string MenuFileCloseAll => Get("MenuFileCloseAll");
        public static string MenuFileCloseAllButCurrent => Get("MenuFileCloseAllButCurrent");
        public static string MenuFileExit => Get("MenuFileExit");
        public static string MenuFileNew => Get("MenuFileNew");
        public static string MenuFileOpen => Get("MenuFileOpen");
        public static string MenuFileSave => Get("MenuFileSave");
        public static string MenuFileSaveAll => Get("MenuFileSaveAll");
        public static string MenuFileSettings => Get("MenuFileSettings");
        public static string MercatorProjection => Get("MercatorProjection");
        public static string MergeContainers => Get("MergeContainers");
        public static string Method => Get("Method");
        public static string Minimum => Get("Minimum");
        public static string Name => Get("Name");
        public static string NewFilename => Get("NewFilename");
        public static string NewFromCoordinateSystem => Get("NewFromCoordinateSystem");
        public static string NewToCoordinateSystem => Get("NewToCoordinateSystem");
        public static string NormalizedResidual => Get("NormalizedResidual");
        public static string NormalizedResidualShort => Get("NormalizedResidualShort");
        public static string NrContainersShort => Get("NrContainersShort");
        public static string NrCoordinates => Get("NrCoordinates");
        public static string NrMatchedCoordinates => Get("NrMatchedCoordinates");
        public static string NrNormalizedResidualWarnings => Get("NrNormalizedResidualWarnings");
        public static string NrNormalizedResidualWarningsToolTip => Get("NrNormalizedResidualWarningsToolTip");
        public static string NumberOfConversions => Get("NumberOfConversions");
        public static string NumberOfCoordinates => Get("NumberOfCoordinates");
        public static string Ok => Get("Ok");
        public static string Open => Get("Open");
        public static string OpenExplorer => Get("OpenExplorer");
        public static string OpenExplorerToolTip => Get("OpenExplorerToolTip");
        public static string OriginalCoordinateConversion => Get("OriginalCoordinateConversion");
        public static string Others => Get("Others");
        public static string OutData => Get("OutData");
        public static string Output => Get("Output");
        public static string OutputFolder => Get("OutputFolder");
        public static string Parameter => Get("Parameter");
        public static string Password => Get("Password");
        public static string Plane => Get("Plane");
        public static string PolynomACoefficients => Get("PolynomACoefficients");
        public static string PolynomBCoefficients => Get("PolynomBCoefficients");
        public static string PolynomCoefficients => Get("PolynomCoefficients");
        public static string PolynomDegrees => Get("PolynomDegrees");
        public static string Polynomial => Get("Polynomial");
        public static string PolynomialType => Get("PolynomialType");
        public static string Preview => Get("Preview");
        public static string ProjectionAspect => Get("ProjectionAspect");
        public static string Projections => Get("Projections");
        public static string ProjOperator => Get("ProjOperator");
        public static string ProjString => Get("ProjString");
        public static string Properties => Get("Properties");
        public static string RemoveHeightIfPossible => Get("RemoveHeightIfPossible");
        public static string Report => Get("Report");
        public static string Reset => Get("Reset");
        public static string ResetToolTip => Get("ResetToolTip");
        public static string ResetUserSettingsToolTip => Get("ResetUserSettingsToolTip");
        public static string ResidualArrowScale => Get("ResidualArrowScale");
        public static string ResidualSurfaceHeight => Get("ResidualSurfaceHeight");
        public static string Result => Get("Result");
        public static string ReviewAndStoreImportedConversionsTitle => Get("ReviewAndStoreImportedConversionsTitle");
        public static string Rotation3DUnit => Get("Rotation3DUnit");
        public static string RotationUnitDeg => Get("RotationUnitDeg");
        public static string Save => Get("Save");
        public static string Scale => Get("Scale");
        public static string ScaleCorrection => Get("ScaleCorrection");
        public static string ScaleReductionFactor => Get("ScaleReductionFactor");
        public static string ScaleX => Get("ScaleX");
        public static string ScaleY => Get("ScaleY");
        public static string Search => Get("Search");
        public static string Select => Get("Select");
        public static string SelectColor => Get("SelectColor");
        public static string Selected => Get("Selected");
        public static string SelectEllipsoid => Get("SelectEllipsoid");
        public static string SelectVisualizationTool => Get("SelectVisualizationTool");
        public static string Settings => Get("Settings");
        public static string ShowBroadResiduals => Get("ShowBroadResiduals");
        public static string ShowContainerName => Get("ShowContainerName");
        public static string ShowFlags => Get("ShowFlags");
        public static string ShowHeightConversions => Get("ShowHeightConversions");
        public static string ShowHeightSystems => Get("ShowHeightSystems");
        public static string ShowIds => Get("ShowIds");
        public static string ShowSelected => Get("ShowSelected");
        public static string Similarity => Get("Similarity");
        public static string SimpleTransformation => Get("SimpleTransformation");
        public static string SixParameter => Get("SixParameter");
        public static string StandardParallel => Get("StandardParallel");
        public static string StandardParallel1st => Get("StandardParallel1st");
        public static string StandardParallel2nd => Get("StandardParallel2nd");
        public static string StandardUncertainty => Get("StandardUncertainty");
        public static string StandardUncertaintyShort => Get("StandardUncertaintyShort");
        public static string Static => Get("Static");
        public static string Status => Get("Status");
        public static string StereographicProjection => Get("StereographicProjection");
        public static string StoreInDatabase => Get("StoreInDatabase");
        public static string StoreInDatabaseToolTip => Get("StoreInDatabaseToolTip");
        public static string SystemValidators => Get("SystemValidators");
        public static string ThreeD => Get("ThreeD");
        public static string Title => Get("Title");
        public static string ToCoordinates => Get("ToCoordinates");
        public static string ToCoordinateSystem => Get("ToCoordinateSystem");
        public static string ToHeight => Get("ToHeight");
        public static string ToolbarEditToolTip => Get("ToolbarEditToolTip");
        public static string ToolbarEstimateToolTip => Get("ToolbarEstimateToolTip");
        public static string ToolbarSearchToolTip => Get("ToolbarSearchToolTip");
        public static string ToolbarTransformToolTip => Get("ToolbarTransformToolTip");
        public static string ToState => Get("ToState");
        public static string Transform => Get("Transform");
        public static string Transformation => Get("Transformation");
        public static string TransformationConversionAndContainerStatus => Get("TransformationConversionAndContainerStatus");
        public static string TransformationCoordinateStatus => Get("TransformationCoordinateStatus");
        public static string TransformationDetails => Get("TransformationDetails");
        public static string TransformationDetailsGTransLib => Get("TransformationDetailsGTransLib");
        public static string Translation => Get("Translation");
        public static string Translation2DUnit => Get("Translation2DUnit");
        public static string Translation3DUnit => Get("Translation3DUnit");
        public static string TranslationXMUnit => Get("TranslationXMUnit");
        public static string TranslationYMUnit => Get("TranslationYMUnit");
        public static string Triangles => Get("Triangles");
        public static string Type => Get("Type");
        public static string Unitary => Get("Unitary");
        public static string UseCredentials => Get("UseCredentials");
        public static string Used => Get("Used");
        public static string UseFlags => Get("UseFlags");
        public static string UseFromEpoch => Get("UseFromEpoch");
        public static string UseIds => Get("UseIds");
        public static string UseInteractiveMode => Get("UseInteractiveMode");
        public static string UseInteractiveModeToolTip => Get("UseInteractiveModeToolTip");
        public static string UseResiduals => Get("UseResiduals");
        public static string UseResidualsToolTip => Get("UseResidualsToolTip");
        public static string UserGuidelines => Get("UserGuidelines");
        public static string UserName => Get("UserName");
        public static string UseToEpoch => Get("UseToEpoch");
        public static string Value => Get("Value");
        public static string VersionHistory => Get("VersionHistory");
        public static string VersionHistoryFile => Get("VersionHistoryFile");
        public static string Visibility => Get("Visibility");
        public static string VisualizationTool => Get("VisualizationTool");
        public static string Warnings => Get("Warnings");
        public static string WebMercator => Get("WebMercator");
        public static string WrapCoordinates => Get("WrapCoordinates");
    }
}
