/*
 * Third import-wizard page, used for fixed-width input. Its only setting is the tab spacing, which
 * starts at 8. A change notifies listeners and rebuilds a fixed-width preview from the lines,
 * using the row, comment and quote settings page 0 saved in TextImportWizardData, with every
 * delimiter option off. On activation it sets NextPageIndex to -1 and builds the first preview,
 * and SaveEntries stores the tab spacing back into the shared data.
 */
using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
    internal class TextImportWizardPage2 : WizardPage
    {
        #region Private

        private IEnumerable<string> _lines;
        private int _maxCols;
        private int _tabSpacing;
        private string[][] _previewText;

        #endregion

        #region Constructor

        /// <summary>
        /// Tab spacing starts at 8, the same value the other pages pass in its argument slot.
        /// </summary>
        public TextImportWizardPage2(IEnumerable<string> lines, int maxCols)
            : base()
        {
            _lines = lines;
            _maxCols = maxCols;
            _tabSpacing = 8;
        }

        #endregion

        #region Public

        public int TabSpacing
        {
            get { return _tabSpacing; }
            set
            {
                // Unchanged values return early. A changed value rebuilds the preview, which has
                // no effect until TextImportWizardData is attached.
                if (value == _tabSpacing)
                    return;

                _tabSpacing = value;
                SendPropertyChanged(nameof(TabSpacing));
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
            // Replaces the index page 0 set with -1. It then builds the first preview, because
            // setter calls before activation could not.
            WizardData.NextPageIndex = -1;
            UpdatePreviewText();
        }

        public override void SaveEntries()
        {
            // With null or any wizard data other than TextImportWizardData, the tab spacing is not
            // stored.
            var wizardData = WizardData as TextImportWizardData;
            if (wizardData == null)
                return;

            // Only the tab spacing is stored here; page 0 already saved the mode, row, comment and
            // quote settings.
            wizardData.TabSpacing = TabSpacing;
        }

        #endregion

        #region Helpers

        private void UpdatePreviewText()
        {
            var wizardData = WizardData as TextImportWizardData;
            if (wizardData == null)
                return;

            // All delimiter flags are false and the custom delimiter is null. TabSpacing goes into
            // the slot where the other pages pass 8.
            PreviewText = TextImportWizard.GetPreviewText(_lines,
                                                          _maxCols,
                                                          TextImportWizardData.LineMode.FixedWidth,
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
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          false,
                                                          null,
                                                          false,
                                                          TabSpacing,
                                                          14);
        }

        #endregion
    }
}
