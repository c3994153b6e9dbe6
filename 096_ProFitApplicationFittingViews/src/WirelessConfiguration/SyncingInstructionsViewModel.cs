/*
 * View model for a syncing instructions panel with a fixed heading and fixed instruction text.
 * Instructions is rebuilt from that text whenever TextToBold is set, and IsControlSelected is a
 * separate flag.
 */
using ProFit.Controls.General.WPF;
using System.Collections.Generic;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{   
    public class SyncingInstructionsViewModel : PropertyChangedViewModel
    {
        private string _instructionText;
        private string _textToBold;
        private DualStyleTextBlockViewModel _instructions;
        private bool _isControlSelected;
        
        public SyncingInstructionsViewModel(string heading, string instructions)
        {
            this.Heading = heading;
            this._instructionText = instructions;
            // Built here so Instructions is available before TextToBold is ever set, and at that
            // point the word list is empty.
            this.Instructions = BuildText();
        }
        
        public string TextToBold
        {
            get { return _textToBold; }
            set
            {
                SetProperty(ref _textToBold, value, nameof(this.TextToBold));
                this.Instructions = BuildText();
            }
        }

        private DualStyleTextBlockViewModel BuildText()
        {
            // Blank instruction text yields null Instructions rather than an empty view model.
            if (string.IsNullOrWhiteSpace(_instructionText))
                return null;

            List<string> words = new List<string>();
            // The list holds at most one entry: with text "Press the button" and TextToBold
            // "button" it is ["button"], and a blank TextToBold leaves it empty.
            if (!string.IsNullOrWhiteSpace(_textToBold))
                words.Add(_textToBold);

            return new DualStyleTextBlockViewModel(_instructionText, words);
        }

        public string Heading { get; }

        public DualStyleTextBlockViewModel Instructions
        {
            get { return this._instructions; }
            set
            {
                SetProperty(ref _instructions, value, nameof(this.Instructions));
            }
        }       

        public bool IsControlSelected
        {
            get { return _isControlSelected; }
            set { SetProperty(ref _isControlSelected, value, nameof(IsControlSelected)); }
        }
    }
}
