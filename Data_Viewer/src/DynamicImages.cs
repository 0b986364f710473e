/*
 * Picks the icon image shown for a variable, dataset or data file. Each icon is loaded once from
 * the CommonWPF resources into a static field and shared by every caller. Each GetImage overload
 * chooses by the object's type or kind, and returns null when no icon applies.
 */
namespace Data_Viewer
{
    using CommonWPF;
    using DataModel.Data.DataFiles;
    using DataModel.Data.DataFiles.Datasets;
    using DataModel.Data.DataFiles.Variables;
    using System.Windows.Media;

    public static class DynamicImages
    {
        public static readonly ImageSource StringIcon = ImageProvider.GetImage("/Resources/NodeIcons/VarString.png", "CommonWPF", false);
        public static readonly ImageSource NumericIcon = ImageProvider.GetImage("/Resources/NodeIcons/VarNumber.png", "CommonWPF", false);
        public static readonly ImageSource DerivedIcon = ImageProvider.GetImage("/Resources/NodeIcons/VarDerived.png", "CommonWPF", false);
        public static readonly ImageSource SASFileIcon = ImageProvider.GetImage("/Resources/DataFiles/SAS.png", "CommonWPF", false);
        public static readonly ImageSource ExcelFileIcon = ImageProvider.GetImage("/Resources/DataFiles/Excel.png", "CommonWPF", false);
        public static readonly ImageSource FormatsIcon = ImageProvider.GetImage("/Resources/NodeIcons/Formats.png", "CommonWPF", false);
        public static readonly ImageSource GroupIcon = ImageProvider.GetImage("/Resources/NodeIcons/GroupIcon.png", "CommonWPF", false);

        public static ImageSource GetImage(Variable Variable)
        {
            // Any VariableType not listed here yields null, so callers must cope with having no
            // image.
            switch(Variable.Type)
            {
                case VariableType.String: return StringIcon;
                case VariableType.Numeric: return NumericIcon;
                case VariableType.Derived: return DerivedIcon;
                case VariableType.Group: return GroupIcon;
                default: return null;
            }
        }

        public static ImageSource GetImage(Dataset Dataset)
        {
            // Formats is checked first, so a formats dataset gets FormatsIcon even if it is also a
            // SAS or Excel dataset.
            if (Dataset.IsFormats) return FormatsIcon;
            if (Dataset as SASDataset != null) return SASFileIcon;
            if (Dataset as ExcelDataset != null) return ExcelFileIcon;
            return null;
        }

        public static ImageSource GetImage(DataFile Datafile)
        {
            // Only SAS data files get an icon; every other DataFile type yields null.
            if (Datafile as SASDataFile != null) return SASFileIcon;
            return null;
        }
    }
}
