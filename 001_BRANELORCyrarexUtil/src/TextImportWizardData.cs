namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// The text import wizard's settings: the pages write them and TextImportWizard.ParseLines
    /// reads them (through the TextImportVm name).
    /// </summary>
    public class TextImportWizardData : WizardData
    {
        /// <summary>
        /// How page 0 says the columns are found: by delimiter characters the user adds, or by
        /// the empty space in the data set itself (fixed width).
        /// </summary>
        public enum DelimiterTypes
        {
            Added,
            InDataSet
        }

        public enum LineMode
        {
            Delimited,
            FixedWidth
        }

        public LineMode AllLineMode { get; set; }

        /// <summary>
        /// Page 0's choice, kept as the AllLineMode that the parser reads.
        /// </summary>
        public DelimiterTypes DelimiterType
        {
            get { return AllLineMode == LineMode.FixedWidth ? DelimiterTypes.InDataSet : DelimiterTypes.Added; }
            set { AllLineMode = value == DelimiterTypes.InDataSet ? LineMode.FixedWidth : LineMode.Delimited; }
        }

        public int StartAtRow { get; set; }
        public bool StopAtFirstBlankLine { get; set; }
        public bool UseCommentC { get; set; }
        public bool UseCommentAsterisk { get; set; }
        public bool UseCommentDollar { get; set; }
        public bool UseCommentForwardSlashes { get; set; }
        public bool UseCommentCustom { get; set; }
        public string CustomCommentString { get; set; }
        public bool AllowWhiteSpaceBeforeComment { get; set; }
        public bool RespectDoubleQuotes { get; set; }
        public bool RespectSingleQuotes { get; set; }
        public bool StripQuotes { get; set; }
        public bool UseSpaceDelimiter { get; set; }
        public bool UseTabDelimiter { get; set; }
        public bool UseCommaDelimiter { get; set; }
        public bool UseSemicolonDelimiter { get; set; }
        public bool UseCustomDelimiter { get; set; }
        public string CustomDelimiter { get; set; }
        public bool ConsecutiveDelimitersAsOne { get; set; }
        public int TabSpacing { get; set; }
    }
}
