/*
 * Holds display data for one get-started entry (icon, padding, link, sub-items) and tracks which
 * sub-item is chosen by name. Icon, GridPadding, Uri and SubItems are set through the base class's
 * SetProperty, while Id, Name and IconName are plain auto-properties. SetSelectedSubitem fills the
 * two selection properties from the current SubItems, so they only stay current if it is called
 * again after SubItems is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace brataza {

    public class GetStartedItem : ViewModelBase {

        #region Attributes

        private ImageSource icon;
        private Thickness gridPadding;
        private string uri;
        private IList<GetStartedSubItem> subItems;

        #endregion Attributes

        #region Constructor

        public GetStartedItem() { }

        #endregion Constructor

        #region Properties

        public string Id { get; set; }
        public string Name { get; set; }
        public string IconName { get; set; }
        public ImageSource Icon {
            get { return this.icon; }
            set { this.SetProperty(ref this.icon, value); }
        }
        public Thickness GridPadding {
            get { return this.gridPadding; }
            set { this.SetProperty(ref this.gridPadding, value); }
        }
        public string Uri {
            get { return this.uri; }
            set { this.SetProperty(ref this.uri, value); }
        }
        public IList<GetStartedSubItem> SubItems {
            get { return this.subItems; }
            set { this.SetProperty(ref this.subItems, value); }
        }
        /// <summary>
        /// Holds -1 when nothing is selected; only SetSelectedSubitem writes it and SelectSubItem,
        /// and it assigns them directly rather than through SetProperty.
        /// </summary>
        public int IndexSelectSubItem { get; private set; }
        public GetStartedSubItem SelectSubItem { get; private set; }

        #endregion Properties

        #region Public methods

        public void SetSelectedSubitem(string name) {
            // Reset first, so a null or empty list or an unmatched name leaves index -1 and no
            // sub-item.
            this.IndexSelectSubItem = -1;
            this.SelectSubItem = null;

            if (this.subItems == null || !this.subItems.Any()) { return; }
            // Names compare case-sensitively, and the loop does not stop at a match, so with
            // duplicates the last one wins: names A, B, A searched for A give index 2.
            for (int i = 0; i < this.subItems.Count; i++) {
                if (this.subItems[i].Name != name) { continue; }
                this.SelectSubItem = this.subItems[i];
                this.IndexSelectSubItem = i;
            }
        }

        #endregion Public methods

    }
}
