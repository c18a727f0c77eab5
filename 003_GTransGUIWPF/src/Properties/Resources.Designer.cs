using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;

namespace Properties {
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (Resources.resourceMan == null)
                    Resources.resourceMan = new ResourceManager("Properties.Resources", typeof (Resources).Assembly);
                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }
            set
            {
                Resources.resourceCulture = value;
            }
        }

        public static string BrokenConversion
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (BrokenConversion), Resources.resourceCulture);
            }
        }

        public static string CreateDeleteOperatorToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (CreateDeleteOperatorToolTip), Resources.resourceCulture);
            }
        }

        public static string CreateMoveOperatorDownToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (CreateMoveOperatorDownToolTip), Resources.resourceCulture);
            }
        }

        public static string CreateMoveOperatorUpToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (CreateMoveOperatorUpToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationCloseEstimationToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationCloseEstimationToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationCreateConversionTitle
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationCreateConversionTitle), Resources.resourceCulture);
            }
        }

        public static string EstimationCreateConversionToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationCreateConversionToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationCreateLocalSystemToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationCreateLocalSystemToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationExportConversionTitle
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationExportConversionTitle), Resources.resourceCulture);
            }
        }

        public static string EstimationExportConversionToFileToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationExportConversionToFileToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationLoadEstimationToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationLoadEstimationToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationReportEstimationToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationReportEstimationToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationResultUsedToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationResultUsedToolTip), Resources.resourceCulture);
            }
        }

        public static string EstimationSaveEstimationToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (EstimationSaveEstimationToolTip), Resources.resourceCulture);
            }
        }

        public static string FilterConversionsContainingStringToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (FilterConversionsContainingStringToolTip), Resources.resourceCulture);
            }
        }

        public static string ImportTfSelectFromCoordToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ImportTfSelectFromCoordToolTip), Resources.resourceCulture);
            }
        }

        public static string ImportTfSelectFromHeightToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ImportTfSelectFromHeightToolTip), Resources.resourceCulture);
            }
        }

        public static string ImportTfSelectToCoordToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ImportTfSelectToCoordToolTip), Resources.resourceCulture);
            }
        }

        public static string ImportTfSelectToHeightToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ImportTfSelectToHeightToolTip), Resources.resourceCulture);
            }
        }

        public static string MainSkin
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (MainSkin), Resources.resourceCulture);
            }
        }

        public static string NrReadCoordinateContainersToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (NrReadCoordinateContainersToolTip), Resources.resourceCulture);
            }
        }

        public static string NumberOfItems
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (NumberOfItems), Resources.resourceCulture);
            }
        }

        public static string SelectFromCoordinateSystemToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (SelectFromCoordinateSystemToolTip), Resources.resourceCulture);
            }
        }

        public static string SelectionOpenAndTransform
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (SelectionOpenAndTransform), Resources.resourceCulture);
            }
        }

        public static string SelectOutputFolder
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (SelectOutputFolder), Resources.resourceCulture);
            }
        }

        public static string SelectToCoordinateSystemToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (SelectToCoordinateSystemToolTip), Resources.resourceCulture);
            }
        }

        public static string ShowHeightConversionsToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ShowHeightConversionsToolTip), Resources.resourceCulture);
            }
        }

        public static string ShowHeightSystemsToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ShowHeightSystemsToolTip), Resources.resourceCulture);
            }
        }

        public static string ShowSelectedCoordsOnMapToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ShowSelectedCoordsOnMapToolTip), Resources.resourceCulture);
            }
        }

        public static string SwitchFromAndToSystemToolTip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (SwitchFromAndToSystemToolTip), Resources.resourceCulture);
            }
        }

        public static string ToolTipCoordinateConversionSelectedContainingName
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (ToolTipCoordinateConversionSelectedContainingName), Resources.resourceCulture);
            }
        }

        public static string UseResiduals
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (UseResiduals), Resources.resourceCulture);
            }
        }

        public static string WarningCouldNotTransformCoordinatesToMap
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (WarningCouldNotTransformCoordinatesToMap), Resources.resourceCulture);
            }
        }

        public static string WarningCouldNotTransformCoordinatesToMapTooltip
        {
            get
            {
                return Resources.ResourceManager.GetString(nameof (WarningCouldNotTransformCoordinatesToMapTooltip), Resources.resourceCulture);
            }
        }
    }
}
