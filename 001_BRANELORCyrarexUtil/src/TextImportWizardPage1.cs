/*
 * Second import-wizard page, used for delimited input: it holds which delimiters split a line
 * (only comma is on at first), an optional custom delimiter, and whether consecutive delimiters
 * count as one. Each setter returns early on an unchanged value; otherwise it notifies listeners
 * and rebuilds the preview. The preview combines these settings with the row, comment and quote
 * settings that page 0 saved in TextImportWizardData, so it is built only once that data is
 * attached, at the latest in OnActivate. SaveEntries writes the delimiter settings back into the
 * same data object.
 */
using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
    internal class TextImportWizardPage1 : WizardPage
    {
        #region Private

        private IEnumerable<string> _lines;
        /// <summary>
        /// Passed unchanged to every preview build; this page uses it nowhere else.
        /// </summary>
        private int _maxCols;
        private bool _useSpaceDelimiter;
        private bool _useTabDelimiter;
        private bool _useCommaDelimiter;
        private bool _useSemicolonDelimiter;
        private bool _useCustomDelimiter;
        private string _customDelimiter;
        private bool _consecutiveDelimitersAsOne;
        private string[][] _previewText;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the comma delimiter starts on. Fields are set directly, so nothing is notified or
        /// previewed at construction.
        /// </summary>
        public TextImportWizardPage1(IEnumerable<string> lines, int maxCols)
            : base()
        {
            _lines = lines;
            _maxCols = maxCols;
            _useSpaceDelimiter = false;
            _useTabDelimiter = false;
            _useCommaDelimiter = true;
            _useSemicolonDelimiter = false;
            _useCustomDelimiter = false;
            _customDelimiter = string.Empty;
            _consecutiveDelimitersAsOne = false;
        }

        #endregion

        #region Public

        public bool UseSpaceDelimiter
        {
            get { return _useSpaceDelimiter; }
            set
            {
                if (value == _useSpaceDelimiter)
                    return;

                _useSpaceDelimiter = value;
                SendPropertyChanged(nameof(UseSpaceDelimiter));
                UpdatePreviewText();
            }
        }

        public bool UseTabDelimiter
        {
            get { return _useTabDelimiter; }
            set
            {
                if (value == _useTabDelimiter)
                    return;

                _useTabDelimiter = value;
                SendPropertyChanged(nameof(UseTabDelimiter));
                UpdatePreviewText();
            }
        }

        public bool UseCommaDelimiter
        {
            get { return _useCommaDelimiter; }
            set
            {
                if (value == _useCommaDelimiter)
                    return;

                _useCommaDelimiter = value;
                SendPropertyChanged(nameof(UseCommaDelimiter));
                UpdatePreviewText();
            }
        }

        public bool UseSemicolonDelimiter
        {
            get { return _useSemicolonDelimiter; }
            set
            {
                if (value == _useSemicolonDelimiter)
                    return;

                _useSemicolonDelimiter = value;
                SendPropertyChanged(nameof(UseSemicolonDelimiter));
                UpdatePreviewText();
            }
        }

        public bool UseCustomDelimiter
        {
            get { return _useCustomDelimiter; }
            set
            {
                if (value == _useCustomDelimiter)
                    return;

                _useCustomDelimiter = value;
                SendPropertyChanged(nameof(UseCustomDelimiter));
                UpdatePreviewText();
            }
        }

        public string CustomDelimiter
        {
            get { return _customDelimiter; }
            set
            {
                // String == compares contents, so retyping the same delimiter does not rebuild the
                // preview.
                if (value == _customDelimiter)
                    return;

                _customDelimiter = value;
                SendPropertyChanged(nameof(CustomDelimiter));
                UpdatePreviewText();
            }
        }

        public bool ConsecutiveDelimitersAsOne
        {
            get { return _consecutiveDelimitersAsOne; }
            set
            {
                if (value == _consecutiveDelimitersAsOne)
                    return;

                _consecutiveDelimitersAsOne = value;
                SendPropertyChanged(nameof(ConsecutiveDelimitersAsOne));
                UpdatePreviewText();
            }
        }

        public string[][] PreviewText
        {
            get { return _previewText; }
            set
            {
                // Comparison is by reference, so only a different array instance raises the
                // notification.
                if (value == _previewText)
                    return;

                _previewText = value;
                SendPropertyChanged(nameof(PreviewText));
            }
        }

        public override void OnActivate(WizardData wizardData)
        {
            base.OnActivate(wizardData);
            // Replaces the 1 or 2 that page 0 set with -1 when this page is shown. It then builds
            // the preview, since wizard data is now attached and setters before this point could
            // not build one.
            WizardData.NextPageIndex = -1;
            UpdatePreviewText();
        }

        public override void SaveEntries()
        {
            // With null or any wizard data other than TextImportWizardData, nothing is stored.
            var wizardData = WizardData as TextImportWizardData;
            if (wizardData == null)
                return;

            wizardData.UseSpaceDelimiter = UseSpaceDelimiter;
            wizardData.UseTabDelimiter = UseTabDelimiter;
            wizardData.UseCommaDelimiter = UseCommaDelimiter;
            wizardData.UseSemicolonDelimiter = UseSemicolonDelimiter;
            wizardData.UseCustomDelimiter = UseCustomDelimiter;
            wizardData.CustomDelimiter = CustomDelimiter;
            wizardData.ConsecutiveDelimitersAsOne = ConsecutiveDelimitersAsOne;
        }

        public override void UpdateValidity()
        {
            // Valid when the custom delimiter is null or at most one character long: an empty text
            // or ";" passes, while "::" fails.
            Valid = CustomDelimiter == null || CustomDelimiter.Length < 2;
        }

        #endregion

        #region Helpers

        private void UpdatePreviewText()
        {
            // Without TextImportWizardData attached, setters change only the fields, and the
            // preview is first built in OnActivate.
            var wizardData = WizardData as TextImportWizardData;
            if (wizardData == null)
                return;

            // Row, comment and quote options come from what page 0 saved through SaveEntries, and
            // delimiter options come from this page. The tab-spacing slot gets 8, the value page 2
            // also starts with.
            PreviewText = TextImportWizard.GetPreviewText(_lines,
                                                          _maxCols,
                                                          TextImportWizardData.LineMode.Delimited,
                                                          wizardData.StartAtRow,
                                                          wizardData.StopAtFirstBlankLine,
                                                          wizardData.UseCommentC,
                                                          wizardData.UseCommentAsterisk,
                                                          wizardData.UseCommentDollar,
                                                          wizardData.UseCommentForwardSlashes,
                                                          wizardData.UseCommentCustom,
                                                          wizardData.CustomCommentString,
                                                          wizardData.AllowWhiteSpaceBeforeComment,
                                                          wizardData.RespectDoubleQuotes,
                                                          wizardData.RespectSingleQuotes,
                                                          wizardData.StripQuotes,
                                                          UseSpaceDelimiter,
                                                          UseTabDelimiter,
                                                          UseCommaDelimiter,
                                                          UseSemicolonDelimiter,
                                                          UseCustomDelimiter,
                                                          CustomDelimiter,
                                                          ConsecutiveDelimitersAsOne,
                                                          8,
                                                          14);
        }

        #endregion
    }
}
