/*
 * Holds the import wizard's first page of settings: delimited or fixed-width reading, the first
 * row to read, whether to stop at the first blank line, which comment markers skip lines, and the
 * quote options. Each setter returns early on an unchanged value; otherwise it raises a
 * property-change notification, and the row and comment setters also rebuild a single-column
 * preview through TextImportWizard.GetPreviewText. The mode choice sets WizardData.NextPageIndex
 * to 1 or 2 and decides validity. SaveEntries copies every setting into the shared
 * TextImportWizardData, which pages 1 and 2 then read to build their own previews.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRANELOR.Cyrarex.Util
{
    internal class TextImportWizardPage0 : WizardPage
    {
        #region Private

        /// <summary>
        /// The raw input lines, kept exactly as given; TotalLines and every preview rebuild
        /// enumerate this sequence again.
        /// </summary>
        private IEnumerable<string> _lines;
        /// <summary>
        /// Flag for delimited mode; _radio2Checked is fixed width. Each setter changes only its own
        /// flag, so both can be true or both false, and UpdateValidity checks for exactly one.
        /// </summary>
        private bool _radio1Checked;
        private bool _radio2Checked;
        private int _startAtRow;
        private bool _stopAtFirstBlankLine;
        private bool _useCommentC;
        private bool _useCommentAsterisk;
        private bool _useCommentDollar;
        private bool _useCommentForwardSlashes;
        private bool _useCommentCustom;
        private string _customCommentString;
        private bool _allowWhiteSpaceBeforeComment;
        private bool _respectDoubleQuotes;
        private bool _respectSingleQuotes;
        private bool _stripQuotes;
        private string[][] _previewText;

        #endregion

        #region Constructor

        /// <summary>
        /// Fields are set directly rather than through the properties, so no notification,
        /// next-page change or validity check runs at construction. RespectDoubleQuotes,
        /// RespectSingleQuotes and StripQuotes keep their default of false.
        /// </summary>
        public TextImportWizardPage0(IEnumerable<string> lines)
            : base()
        {
            _lines = lines;
            _radio1Checked = true;
            _radio2Checked = false;
            _stopAtFirstBlankLine = false;
            _useCommentC = false;
            _useCommentAsterisk = false;
            _useCommentDollar = false;
            _useCommentForwardSlashes = false;
            _useCommentCustom = false;
            _customCommentString = string.Empty;
            _allowWhiteSpaceBeforeComment = true;

            // This is set last and through the property. _startAtRow starts at 0, so the value 1
            // passes the change check, raises the notification and builds the first preview from
            // the defaults above. That preview needs no WizardData, so it can run before
            // activation.
            StartAtRow = 1;
        }

        #endregion

        #region Public

        [DisplayName("Delimited")]
        public bool Radio1Checked
        {
            get { return _radio1Checked; }
            set
            {
                // The early return keeps an unchanged value from recomputing the next page and
                // validity or from raising a notification.
                if (_radio1Checked == value)
                    return;

                _radio1Checked = value;
                // The next page is chosen first, then listeners are told, then Valid is recomputed
                // from both flags.
                SetNextPage();
                SendPropertyChanged(nameof(Radio1Checked));
                UpdateValidity();
            }
        }

        [DisplayName("Fixed width")]
        public bool Radio2Checked
        {
            get { return _radio2Checked; }
            set
            {
                if (_radio2Checked == value)
                    return;

                // Same steps as Radio1Checked. Setting this true does not clear Radio1Checked, and
                // while both are true SetNextPage keeps index 1 and UpdateValidity reports not
                // valid.
                _radio2Checked = value;
                SetNextPage();
                SendPropertyChanged(nameof(Radio2Checked));
                UpdateValidity();
            }
        }

        public int StartAtRow
        {
            get { return _startAtRow; }
            set
            {
                if (value == _startAtRow)
                    return;

                _startAtRow = value;
                SendPropertyChanged(nameof(StartAtRow));
                // Only the row and comment setters rebuild the preview, because these are the only
                // user inputs this page's preview takes.
                UpdatePreviewText();
            }
        }

        public bool StopAtFirstBlankLine
        {
            get { return _stopAtFirstBlankLine; }
            set
            {
                if (value == _stopAtFirstBlankLine)
                    return;

                _stopAtFirstBlankLine = value;
                SendPropertyChanged(nameof(StopAtFirstBlankLine));
                UpdatePreviewText();
            }
        }

        public bool UseCommentC
        {
            get { return _useCommentC; }
            set
            {
                if (_useCommentC == value)
                    return;

                _useCommentC = value;
                SendPropertyChanged(nameof(UseCommentC));
                UpdatePreviewText();
            }
        }

        public bool UseCommentAsterisk
        {
            get { return _useCommentAsterisk; }
            set
            {
                if (_useCommentAsterisk == value)
                    return;

                _useCommentAsterisk = value;
                SendPropertyChanged(nameof(UseCommentAsterisk));
                UpdatePreviewText();
            }
        }

        public bool UseCommentDollar
        {
            get { return _useCommentDollar; }
            set
            {
                if (_useCommentDollar == value)
                    return;

                _useCommentDollar = value;
                SendPropertyChanged(nameof(UseCommentDollar));
                UpdatePreviewText();
            }
        }

        public bool UseCommentForwardSlashes
        {
            get { return _useCommentForwardSlashes; }
            set
            {
                if (_useCommentForwardSlashes == value)
                    return;

                _useCommentForwardSlashes = value;
                SendPropertyChanged(nameof(UseCommentForwardSlashes));
                UpdatePreviewText();
            }
        }

        public bool UseCommentCustom
        {
            get { return _useCommentCustom; }
            set
            {
                if (_useCommentCustom == value)
                    return;

                _useCommentCustom = value;
                SendPropertyChanged(nameof(UseCommentCustom));
                UpdatePreviewText();
            }
        }

        public string CustomCommentString
        {
            get { return _customCommentString; }
            set
            {
                // String == compares contents, so assigning equal text does not notify or rebuild.
                if (_customCommentString == value)
                    return;

                _customCommentString = value;
                SendPropertyChanged(nameof(CustomCommentString));
                UpdatePreviewText();
            }
        }

        public bool AllowWhiteSpaceBeforeComment
        {
            get { return _allowWhiteSpaceBeforeComment; }
            set
            {
                if (_allowWhiteSpaceBeforeComment == value)
                    return;

                _allowWhiteSpaceBeforeComment = value;
                SendPropertyChanged(nameof(AllowWhiteSpaceBeforeComment));
                UpdatePreviewText();
            }
        }

        public bool RespectDoubleQuotes
        {
            get { return _respectDoubleQuotes; }
            set
            {
                // There is no preview rebuild here. This page's preview passes false for every
                // quote option, so changing one cannot change what it shows.
                if (value == _respectDoubleQuotes)
                    return;

                _respectDoubleQuotes = value;
                SendPropertyChanged(nameof(RespectDoubleQuotes));
            }
        }

        public bool RespectSingleQuotes
        {
            get { return _respectSingleQuotes; }
            set
            {
                if (value == _respectSingleQuotes)
                    return;

                _respectSingleQuotes = value;
                SendPropertyChanged(nameof(RespectSingleQuotes));
            }
        }

        public bool StripQuotes
        {
            get { return _stripQuotes; }
            set
            {
                if (value == _stripQuotes)
                    return;

                _stripQuotes = value;
                SendPropertyChanged(nameof(StripQuotes));
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no change check, so every rebuild notifies
        /// listeners.
        /// </summary>
        public string[][] PreviewText
        {
            get { return _previewText; }
            set
            {
                _previewText = value;
                SendPropertyChanged(nameof(PreviewText));
            }
        }

        public int TotalLines
        {
            // Count() walks the whole sequence on each read unless the source is a collection with
            // a known count. A null source gives 0.
            get { return _lines != null ? _lines.Count() : 0; }
        }

        public override void OnActivate(WizardData wizardData)
        {
            base.OnActivate(wizardData);
            // SetNextPage reads WizardData, so it runs after the base activation. It re-applies
            // the next-page index for the current mode each time the page is shown.
            SetNextPage();
        }

        public override void SaveEntries()
        {
            // Only TextImportWizardData carries these settings. With null or any other wizard
            // data, nothing is saved.
            var wizardData = WizardData as TextImportWizardData;
            if (wizardData == null)
                return;

            // Delimited maps to DelimiterTypes.Added and fixed width to InDataSet. Radio1Checked
            // wins if both are set, and if neither is set DelimiterType keeps its previous value.
            if (Radio1Checked)
                wizardData.DelimiterType = TextImportWizardData.DelimiterTypes.Added;
            else if (Radio2Checked)
                wizardData.DelimiterType = TextImportWizardData.DelimiterTypes.InDataSet;

            wizardData.StartAtRow = StartAtRow;
            wizardData.StopAtFirstBlankLine = StopAtFirstBlankLine;
            wizardData.UseCommentC = UseCommentC;
            wizardData.UseCommentAsterisk = UseCommentAsterisk;
            wizardData.UseCommentDollar = UseCommentDollar;
            wizardData.UseCommentForwardSlashes = UseCommentForwardSlashes;
            wizardData.UseCommentCustom = UseCommentCustom;
            wizardData.CustomCommentString = CustomCommentString;
            wizardData.AllowWhiteSpaceBeforeComment = AllowWhiteSpaceBeforeComment;
            wizardData.RespectDoubleQuotes = RespectDoubleQuotes;
            wizardData.RespectSingleQuotes = RespectSingleQuotes;
            wizardData.StripQuotes = StripQuotes;
        }

        public override void UpdateValidity()
        {
            // Exclusive or: true only when exactly one mode is chosen. Both true or both false
            // gives false.
            Valid = Radio1Checked ^ Radio2Checked;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reads only this page's fields and never WizardData, so it works from the constructor
        /// onward. The 8 sits in the argument slot where the fixed-width page passes its
        /// TabSpacing.
        /// </summary>
        private void UpdatePreviewText()
        {
            // This preview shows only row and comment filtering. The mode is fixed to Delimited
            // with every delimiter flag off, so each line should appear as a single column
            // (maxCols 1).
            PreviewText = TextImportWizard.GetPreviewText(_lines,
                                                          1,
                                                          TextImportWizardData.LineMode.Delimited,
                                                          StartAtRow,
                                                          StopAtFirstBlankLine,
                                                          UseCommentC,
                                                          UseCommentAsterisk,
                                                          UseCommentDollar,
                                                          UseCommentForwardSlashes,
                                                          UseCommentCustom,
                                                          CustomCommentString,
                                                          AllowWhiteSpaceBeforeComment,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          null,
                                                          false,
                                                          8,
                                                          7);
        }

        private void SetNextPage()
        {
            // With no wizard data attached there is no index to update, so the call does nothing.
            if (WizardData == null)
                return;

            // Index 1 follows delimited mode and 2 follows fixed width. With neither flag set, the
            // index is left as it was.
            if (Radio1Checked)
            {
                WizardData.NextPageIndex = 1;
            }
            else if (Radio2Checked)
            {
                WizardData.NextPageIndex = 2;
            }
        }

        #endregion
    }
}
