/*
 * Bindable title settings and item list for a context view. The title, its visibility and its
 * color each go through SetProperty.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Validation;
using System.Collections.ObjectModel;

namespace ConfigR.Model
{
    public class Context : ValidatableBase
    {
        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value, nameof(Title)); }

        private bool _isTitleVisible;
        public bool IsTitleVisible { get => _isTitleVisible; set => SetProperty(ref _isTitleVisible, value, nameof(IsTitleVisible)); }

        private string _titleColor;
        public string TitleColor
        { get => _titleColor; set => SetProperty(ref _titleColor, value, nameof(TitleColor)); }

        /// <summary>
        /// ItemList is a plain field, so assigning a new collection raises no change notification.
        /// Only changes inside the ObservableCollection can be observed.
        /// </summary>
        public ObservableCollection<ContextItem> ItemList;
    }
}
