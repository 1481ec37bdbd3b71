// Strongly typed access to Resources.resx, in the form ResXFileCodeGenerator writes.
namespace ParserConfigurator.Properties
{
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ParserConfigurator.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Direction
        {
            get { return ResourceManager.GetString("Direction", resourceCulture); }
        }

        internal static string Duration
        {
            get { return ResourceManager.GetString("Duration", resourceCulture); }
        }

        internal static string EndDate
        {
            get { return ResourceManager.GetString("EndDate", resourceCulture); }
        }

        internal static string StartDate
        {
            get { return ResourceManager.GetString("StartDate", resourceCulture); }
        }

        internal static string EndTime
        {
            get { return ResourceManager.GetString("EndTime", resourceCulture); }
        }

        internal static string StartTime
        {
            get { return ResourceManager.GetString("StartTime", resourceCulture); }
        }

        internal static string IternalLine
        {
            get { return ResourceManager.GetString("IternalLine", resourceCulture); }
        }

        internal static string FarNumber
        {
            get { return ResourceManager.GetString("FarNumber", resourceCulture); }
        }

        internal static string NearNumber
        {
            get { return ResourceManager.GetString("NearNumber", resourceCulture); }
        }

        internal static string Collection
        {
            get { return ResourceManager.GetString("Collection", resourceCulture); }
        }

        internal static string Transfer
        {
            get { return ResourceManager.GetString("Transfer", resourceCulture); }
        }

        internal static string PositionShift
        {
            get { return ResourceManager.GetString("PositionShift", resourceCulture); }
        }

        internal static string TotalDuration
        {
            get { return ResourceManager.GetString("TotalDuration", resourceCulture); }
        }

        internal static string Choose
        {
            get { return ResourceManager.GetString("Choose", resourceCulture); }
        }

        internal static string EmptyError
        {
            get { return ResourceManager.GetString("EmptyError", resourceCulture); }
        }

        internal static string FormatError
        {
            get { return ResourceManager.GetString("FormatError", resourceCulture); }
        }

        internal static string Position
        {
            get { return ResourceManager.GetString("Position", resourceCulture); }
        }

        internal static string SelectionLength
        {
            get { return ResourceManager.GetString("SelectionLength", resourceCulture); }
        }

        internal static string AsteriskFile
        {
            get { return ResourceManager.GetString("AsteriskFile", resourceCulture); }
        }

        internal static string Load
        {
            get { return ResourceManager.GetString("Load", resourceCulture); }
        }

        internal static string ConfigurationFile
        {
            get { return ResourceManager.GetString("ConfigurationFile", resourceCulture); }
        }

        internal static string Save
        {
            get { return ResourceManager.GetString("Save", resourceCulture); }
        }

        internal static string Error
        {
            get { return ResourceManager.GetString("Error", resourceCulture); }
        }

        internal static string ExitNoSave
        {
            get { return ResourceManager.GetString("ExitNoSave", resourceCulture); }
        }

        internal static string ConfiguratorError
        {
            get { return ResourceManager.GetString("ConfiguratorError", resourceCulture); }
        }

        internal static string XmlDelete
        {
            get { return ResourceManager.GetString("XmlDelete", resourceCulture); }
        }

        internal static string Value
        {
            get { return ResourceManager.GetString("Value", resourceCulture); }
        }

        internal static string Condition
        {
            get { return ResourceManager.GetString("Condition", resourceCulture); }
        }

        internal static string WrongFileName
        {
            get { return ResourceManager.GetString("WrongFileName", resourceCulture); }
        }

        internal static string CreationError
        {
            get { return ResourceManager.GetString("CreationError", resourceCulture); }
        }

        internal static string SmdrPattern
        {
            get { return ResourceManager.GetString("SmdrPattern", resourceCulture); }
        }

        internal static string WrongLengthWarn
        {
            get { return ResourceManager.GetString("WrongLengthWarn", resourceCulture); }
        }

        internal static string NoDirectionParsed
        {
            get { return ResourceManager.GetString("NoDirectionParsed", resourceCulture); }
        }

        internal static string WrongConditionWarn
        {
            get { return ResourceManager.GetString("WrongConditionWarn", resourceCulture); }
        }

        internal static string CantSaveCaseStandartPart1
        {
            get { return ResourceManager.GetString("CantSaveCaseStandartPart1", resourceCulture); }
        }

        internal static string CantSaveCaseStandartPart2
        {
            get { return ResourceManager.GetString("CantSaveCaseStandartPart2", resourceCulture); }
        }

        internal static string CantSaveCaseNameConflictPart1
        {
            get { return ResourceManager.GetString("CantSaveCaseNameConflictPart1", resourceCulture); }
        }

        internal static string CantSaveCaseNameConflictPart2
        {
            get { return ResourceManager.GetString("CantSaveCaseNameConflictPart2", resourceCulture); }
        }
    }
}
