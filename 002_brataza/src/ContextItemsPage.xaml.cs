using brataza.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace brataza
{
    public partial class ContextItemsPage : Page
    {
        #region Constants
        private const String tag = "ContextItemsPage";
        #endregion

        #region private fields

        public ContextItemsViewModel ViewModel;

        #endregion

        #region Constructor

        public ContextItemsPage()
        {
            InitializeComponent();
            this.DataContext = ViewModel = new ContextItemsViewModel();

            // these are to set the rectangle width to the desired visible width
            this.stackPanel1.SizeChanged += StackPanel1_SizeChanged;
            this.stackPanel2.SizeChanged += StackPanel2_SizeChanged;
            this.stackPanel3.SizeChanged += StackPanel3_SizeChanged;
            this.stackPanel4.SizeChanged += StackPanel4_SizeChanged;
        }

        // align width to a multiple of 4
        private void StackPanel1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.rect1.Width = (int)e.NewSize.Width / 4 * 4;
        }

        // align width to a multiple of 4
        private void StackPanel2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.rect2.Width = (int)e.NewSize.Width / 4 * 4;
        }

        // align width to a multiple of 4
        private void StackPanel3_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.rect3.Width = (int)e.NewSize.Width / 4 * 4;
        }

        // align width to a multiple of 4
        private void StackPanel4_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.rect4.Width = (int)e.NewSize.Width / 4 * 4;
        }
       
        #endregion

        #region Fold&Unfold
        private void OnFoldandUnfoldManualItems(object sender, RoutedEventArgs e)
        {
            // Fold and Unfolder the manual items
            ViewModel.FoldOrUnfolderManualItems();
        }

        private void OnFoldandUnfoldFaqItems(object sender, RoutedEventArgs e)
        {
            //Fold and Unfolder the Faq items
            ViewModel.FoldOrUnfolderFaqItems();
        }

        private void OnFoldandUnfoldTutorialItems(object sender, RoutedEventArgs e)
        {
            // Fold and Unfolder the tutorial items
            ViewModel.FoldOrUnfolderTutorialItems();
        }

        private void OnFoldandUnfoldErrorItems(object sender, RoutedEventArgs e)
        {
            // Fold and Unfolder Error Info items
            ViewModel.FoldOrUnfolderErrorItems();
        }
        #endregion

        #region ListBoxItemSelectionChanged
        /// <summary>
        /// When the selection of List Box item changed forward this event to up layer. Then Up layer can decide how to deal with this event.
        /// </summary>
        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ContextItem selectedItem = e.AddedItems[0] as ContextItem;
                Logger.Debug(string.Format("Select item \"{0}\", link is \"{1}\"", selectedItem.Title, selectedItem.Href),tag);

                if (ContextItemSelected != null)
                    ContextItemSelected(this, new ContextItemSelectedEventArgs { SelectItem = selectedItem });
                // Enable select the same item child item
                (sender as ListBox).SelectedItem = null;
            }
        }
        #endregion

        /// <summary>
        /// Event handler that triggered when Search page need to navigate to next page. Such as user select one FAQ items or one Manual Item.
        /// </summary>
        public event EventHandler<ContextItemSelectedEventArgs> ContextItemSelected; 
    }

    public class ContextItemsViewModel:ViewModelBase
    {
        #region Private Fields

        private ObservableCollection<ContextItem> _faqItems = new ObservableCollection<ContextItem>();
        private ObservableCollection<ContextItem> _manualItems = new ObservableCollection<ContextItem>();
        private ObservableCollection<ContextItem> _tutorialItems = new ObservableCollection<ContextItem>();
        private ObservableCollection<ContextItem> _errorItems = new ObservableCollection<ContextItem>();

        // The data that we got from server side.
        private List<ContextItem> _allFaqItems = new List<ContextItem>();
        private List<ContextItem> _allManualItems = new List<ContextItem>();
        private List<ContextItem> _allTutorialItems = new List<ContextItem>();
        private List<ContextItem> _allErrorItems = new List<ContextItem>();

        private String _errorMessage;
        #endregion


        #region public properties
        

        /// <summary>
        /// The visible manual items to show in the search result page.
        /// </summary>
        public ObservableCollection<ContextItem> ManualItems
        {
            get { return _manualItems; }
            set 
            {
                _manualItems = value;
                OnPropertyChanged("ManualItems");
            }
        }

        /// <summary>
        /// Whether there are more manual items can be displayed.
        /// </summary>
        public Boolean HasMoreManualItems
        {
            get 
            {
                return _allManualItems.Count > activeCount;
            }
        }
        /// <summary>
        /// Whether the manual Items can be splited with other items.
        /// </summary>
        public bool IsManualItemsSplitVisible
        {
            get 
            {
                // if any other section has items, then this section items split need to be visible.
                return IsFaqItemsSplitVisible || _faqItems.Any();
            }
        }

        /// <summary>
        /// The visible FAQ items.
        /// </summary>
        public ObservableCollection<ContextItem> FaqItems
        {
            get { return _faqItems; }
            set 
            { 
                _faqItems = value;
                OnPropertyChanged("FaqItems");
            }
        }

        /// <summary>
        /// Whether there it has more FAQ items can be displayed.
        /// </summary>
        public Boolean HasMoreFaqItems
        {
            get { return _allFaqItems.Count > activeCount; }
        }

        public bool IsFaqItemsSplitVisible
        {
            get 
            {
                return IsTutorialItemsSplitVisible || _tutorialItems.Any();
            }
        }

        public ObservableCollection<ContextItem> TutorialItems
        {
            get
            {
                return _tutorialItems;
            }
            set
            {
                _tutorialItems = value;
                OnPropertyChanged("TutorialItems");
            }
        }

        public Boolean HasMoreTutorialItems
        {
            get
            {
                return _allTutorialItems.Count > activeCount;
            }
        }

        public bool IsTutorialItemsSplitVisible
        {
            get
            {
                return _errorItems.Any() || !String.IsNullOrEmpty(ErrorMessage);
            }
        }

        public ObservableCollection<ContextItem> ErrorItems
        {
            get { return _errorItems; }
            set 
            { 
                _errorItems = value;
                OnPropertyChanged("ErrorItems");
            }
        }

        public Boolean HasMoreErrorItems
        {
            get { return _allErrorItems.Count > activeCount; }  
        }

        public Boolean IsErrorItemsSplitVisible
        {
            get { return false; }
        }

        public String FoldPathDataManualItems 
        {
            get { return foldPathDataManualItems; }
            set 
            {
                foldPathDataManualItems = value;
                OnPropertyChanged("FoldPathDataManualItems");
            }
        
        }

        public String FoldPathDataManualItems2
        {
            get { return foldPathDataManualItems2; }
            set
            {
                foldPathDataManualItems2 = value;
                OnPropertyChanged("FoldPathDataManualItems2");
            }

        }
        public String FoldPathDataFaqItems
        {
            get { return foldPathDataFaqItems; }
            set 
            {
                foldPathDataFaqItems = value;
                OnPropertyChanged("FoldPathDataFaqItems");
            }

        }

        public String FoldPathDataFaqItems2
        {
            get { return foldPathDataFaqItems2; }
            set
            {
                foldPathDataFaqItems2 = value;
                OnPropertyChanged("FoldPathDataFaqItems2");
            }

        }

        public String FoldPathDataTutorialItems
        {
            get { return foldPathDataTutorialItems; }
            set
            {
                foldPathDataTutorialItems = value;
                OnPropertyChanged("FoldPathDataTutorialItems");
            }

        }

        public String FoldPathDataTutorialItems2
        {
            get { return foldPathDataTutorialItems2; }
            set
            {
                foldPathDataTutorialItems2 = value;
                OnPropertyChanged("FoldPathDataTutorialItems2");
            }

        }

        public String FoldPathDataErrorItems
        {
            get { return foldPathDataErrorItems; }
            set
            {
                foldPathDataErrorItems = value;
                OnPropertyChanged("FoldPathDataErrorItems");
            }

        }

        public String FoldPathDataErrorItems2
        {
            get { return foldPathDataErrorItems2; }
            set
            {
                foldPathDataErrorItems2 = value;
                OnPropertyChanged("FoldPathDataErrorItems2");
            }

        }

        public String ErrorMessage 
        {
            get { return _errorMessage; }
            set 
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
            
        }
        #endregion

        #region Fields
        // the number of visible items
        public const int activeCount = 4;
        /// <summary>
        /// Clear all items and the error message.
        /// </summary>
        internal void CleanData()
        {
            _allFaqItems = new List<ContextItem>();
            _allManualItems = new List<ContextItem>();
            _allTutorialItems = new List<ContextItem>();
            _allErrorItems = new List<ContextItem>();

            FaqItems = new ObservableCollection<ContextItem>();
            ManualItems = new ObservableCollection<ContextItem>();
            TutorialItems = new ObservableCollection<ContextItem>();
            ErrorItems = new ObservableCollection<ContextItem>();
            ErrorMessage = null;
            
            OnPropertyChanged("HasMoreManualItems");
            OnPropertyChanged("HasMoreFaqItems");
            OnPropertyChanged("HasMoreTutorialItems");
            OnPropertyChanged("HasMoreErrorItems");
            OnPropertyChanged("HasErrorInfo");
            OnPropertyChanged("IsManualItemsSplitVisible");
            OnPropertyChanged("IsFaqItemsSplitVisible");
            OnPropertyChanged("IsTutorialItemsSplitVisible");
            OnPropertyChanged("IsErrorItemsSplitVisible");
        }

        private const String foldPathData = "M1,21l11-9l11,9h-3l-8-6l-8,6H1z";
        private const String foldPathData2 = "M1,13l11-9l11,9h-3l-8-6l-8,6H1z";
        private const String UnfoldPathData = "M4,4l8,6l8-6h3l-11,9L1,4H4z";
        private const String UnfoldPathData2 = "M4,12l8,6l8-6h3l-11,9L1,12H4z";

        public Boolean HasErrorInfo 
        {
            get 
            {
                return (_allErrorItems != null &&  _allErrorItems.Any()) || !String.IsNullOrEmpty(ErrorMessage); 
            }
        }
        
        /// <summary>
        /// When new data from server side arrived, Update items, show the new children.
        /// </summary>
        internal void UpdateItems(IEnumerable<ContextItem> faqItems, IEnumerable<ContextItem> manualItems,IEnumerable<ContextItem> tutorialItems,  IEnumerable<ContextItem> errorItems, String errorMsg = null)
        {
            
            _allFaqItems = UniqueItems(faqItems);
            _allManualItems = UniqueItems(manualItems);
            _allTutorialItems = UniqueItems(tutorialItems);
            _allErrorItems = errorItems != null ? UniqueItems(errorItems) : new List<ContextItem>();

            FaqItems = new ObservableCollection<ContextItem>(_allFaqItems.Take(activeCount));
            ManualItems = new ObservableCollection<ContextItem>(_allManualItems.Take(activeCount));
            TutorialItems = new ObservableCollection<ContextItem>(_allTutorialItems.Take(activeCount));
            ErrorItems = new ObservableCollection<ContextItem>(_allErrorItems.Take(activeCount));
            ErrorMessage = errorMsg;
           


            OnPropertyChanged("HasMoreManualItems");
            OnPropertyChanged("HasMoreFaqItems");
            OnPropertyChanged("HasMoreTutorialItems");
            OnPropertyChanged("HasMoreErrorItems");
            OnPropertyChanged("HasErrorInfo");
            OnPropertyChanged("IsManualItemsSplitVisible");
            OnPropertyChanged("IsFaqItemsSplitVisible");
            OnPropertyChanged("IsTutorialItemsSplitVisible");
            OnPropertyChanged("IsErrorItemsSplitVisible");
            // all the button is unfolder
            
            this.FoldPathDataManualItems = UnfoldPathData;
          
            this.FoldPathDataFaqItems = UnfoldPathData;
            this.FoldPathDataTutorialItems = UnfoldPathData;
            this.FoldPathDataErrorItems = UnfoldPathData;


            this.FoldPathDataManualItems2 = UnfoldPathData2;

            this.FoldPathDataFaqItems2 = UnfoldPathData2;
            this.FoldPathDataTutorialItems2 = UnfoldPathData2;
            this.FoldPathDataErrorItems2 = UnfoldPathData2;
        }        

        /// <summary>
        /// Some line has the same short description, so only show one of them.
        /// </summary>
        private static List<ContextItem> UniqueItems(IEnumerable<ContextItem> items)
        {
            List<ContextItem> uniqueItems = new List<ContextItem>();
            foreach (var item in items)
            {
                if (!uniqueItems.Any(i => i.Title.Equals(item.Title, StringComparison.CurrentCultureIgnoreCase)))
                {
                    uniqueItems.Add(item);
                }
            } 
            return uniqueItems;
        }

        /// <summary>
        /// the type is show the result of the Fold and UnFolder the Item. there are three type
        /// </summary>
        internal enum FoldUnfolder
        {
            Fold,
            Unfolder,
            None
            
        }

        /// <summary>
        /// Fold and unfolder the Manual Items，
        /// </summary>
        internal void FoldOrUnfolderManualItems()
        {
            if(FoldOrUnfolderItems(_manualItems, _allManualItems) == FoldUnfolder.Fold)
            {
                FoldPathDataManualItems = UnfoldPathData;
                this.FoldPathDataManualItems2 = UnfoldPathData2;
            }
            else
            {
                FoldPathDataManualItems = foldPathData;
                this.FoldPathDataManualItems2 = foldPathData2;
            } 
        }

        /// <summary>
        /// Fold and unfolder the Faq Items
        /// </summary>
        internal void FoldOrUnfolderFaqItems()
        {
            if (FoldOrUnfolderItems(_faqItems, _allFaqItems) == FoldUnfolder.Fold)
            {
                FoldPathDataFaqItems = UnfoldPathData;
                this.FoldPathDataFaqItems2 = UnfoldPathData2;
            }
            else
            {
                FoldPathDataFaqItems = foldPathData;
                this.FoldPathDataFaqItems2 = foldPathData2;
            } 
        }

        /// <summary>
        /// Fold and unfolder the tutorial Items
        /// </summary>
        internal void FoldOrUnfolderTutorialItems()
        {
            if (FoldOrUnfolderItems(_tutorialItems, _allTutorialItems) == FoldUnfolder.Fold)
            {
                FoldPathDataTutorialItems = UnfoldPathData;
                this.FoldPathDataTutorialItems2 = UnfoldPathData2;
            }
            else
            {
                FoldPathDataTutorialItems = foldPathData;
                this.FoldPathDataTutorialItems2 = foldPathData2;
            }
        }

        /// <summary>
        /// Fold and unfolder the error items
        /// </summary>
        internal void FoldOrUnfolderErrorItems()
        {
            if (FoldOrUnfolderItems(_errorItems, _allErrorItems) == FoldUnfolder.Fold)
            {
                FoldPathDataErrorItems = UnfoldPathData;
                this.FoldPathDataErrorItems2 = UnfoldPathData2; 
            }
            else
            {
                FoldPathDataErrorItems = foldPathData;
                this.FoldPathDataErrorItems2 = foldPathData2;
            }   
        }

        /// <summary>
        /// if current count of visible items is less than the visible count, nothing changes,
        /// if the current count equals the visible count and all items are more than the visible items, then add the remaining items to the current visible items,
        /// if the current count of visible items is greater than the visible count, then delete items from the current visible items
        /// </summary>
        /// <param name="partItems">the current visible items</param>
        /// <param name="allItems">all items from server</param>
        internal FoldUnfolder FoldOrUnfolderItems(ObservableCollection<ContextItem> partItems, List<ContextItem> allItems)
        {
            // if the items number is less than visible item number, then return none
            if(partItems.Count < activeCount)
            {
                return FoldUnfolder.None;
            }
                // if the items number is equals the visible items number, then check the items left, if there it is have more items, then add all items to the visible items,otherwise return none.
            else if(partItems.Count == activeCount)
            {
                if (allItems.Count > activeCount)
                {
                    foreach (var item in allItems.Skip(activeCount))
                    {
                        partItems.Add(item);
                    }
                    return FoldUnfolder.Unfolder;
                }
                else
                {
                    return FoldUnfolder.None;
                }
            }
            else
            {
                // if the items number greater than the visibile items number, delete the extra items.
                while (partItems.Count > activeCount)
                {
                    partItems.RemoveAt(partItems.Count - 1);
                }
                return FoldUnfolder.Fold;
            }  
        }
        #endregion

        private String foldPathDataManualItems = UnfoldPathData;
        private String foldPathDataFaqItems = UnfoldPathData;
        private String foldPathDataTutorialItems = UnfoldPathData;
        private String foldPathDataErrorItems = UnfoldPathData;

        private String foldPathDataManualItems2 = UnfoldPathData2;
        private String foldPathDataFaqItems2 = UnfoldPathData2;
        private String foldPathDataTutorialItems2 = UnfoldPathData2;
        private String foldPathDataErrorItems2 = UnfoldPathData2;

        public ContextItemsViewModel() { }
    }
}
