/*
 * Builds and drives the help navigation model: a fixed list of ten top-level entries, each with
 * optional sub entries, whose web addresses are derived from the current UI culture. The parallel
 * arrays returned by the GetStarted* methods are zipped by index in LoadGetStartedItems, and later
 * code reaches the entries by fixed position: 0 welcome, 1 FAQ, 2 manuals, 3 tutorials, 4
 * glossary, 5 forum. A selection flows from a public entry point (property setter, name, id path,
 * URI or history replay) into SetGetStartItemInternal and SetSelectSubItemInternal. These update
 * the bound menu properties, set navContext, optionally record history in NavManager, and finally
 * hand the address to NavigatingToTarget. Addresses using the local scheme are passed to
 * LocalNavigating subscribers; all others become PageSource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using brataza.Helper;
using System.Threading;
namespace brataza
{
    /// <summary>
    /// Carries the local-scheme address that NavigatingToTarget hands to LocalNavigating
    /// subscribers instead of loading it into PageSource.
    /// </summary>
    public class LocalNavigatingEventAgrs : EventArgs
    {
        public string LocalUri { get; set; }
    }

    public class GetStartedViewModel : ViewModelBase, INavigator
    {
        /// <summary>
        /// Shared static brushes; AboutBackground starts with the normal one and is reset only
        /// through its setter.
        /// </summary>
        readonly static public Brush NormalAboutMenuBackground = new SolidColorBrush(Colors.Black);
        readonly static public Brush ActiveAboutMenuBackground = new SolidColorBrush(Color.FromRgb(43,43,43));
        readonly static char []lanSplitor = new char[] {','};
        /// <summary>
        /// Region names that have tutorial pages; any other region from GetRegionName falls back to
        /// en-US in SetTutorialsUris.
        /// </summary>
        readonly static string[] supportedTutorialsLanguages = new string[] { "en-US", "de-DE" };
        /// <summary>
        /// Path folder names in the same order as the Manuals and Tutorials sub items, so
        /// SelectGetStartItemByUri can turn the first path segment into a sub item index.
        /// </summary>
        readonly static string[] ellemexProducts = new string[] { "EllemexBurningROM", "EllemexExpress", "EllemexMediaHome", "EllemexRecode", "EllemexVideo" };
  
        private const string tag = "GetStartedViewModel";

        private CultureInfo cultureInfo;

        public EventHandler<LocalNavigatingEventAgrs> LocalNavigating;

        /// <summary>
        /// Address prefixes tested by IsKnownUri. A null set means any address with that prefix
        /// matches; a set would limit matches to the listed file names.
        /// </summary>
        private List<KeyValuePair<string, HashSet<string>>> knownUris;
        /// <summary>
        /// History of visited targets; each entry stores this instance as its navigator, so
        /// NavManager can replay an entry later through Go.
        /// </summary>
        internal NavigationManager NavManager { get; private set; }
        /// <summary>
        /// Pair of entry name and sub entry name saved with each history entry, used by Go to
        /// restore the menu selection for a replayed address.
        /// </summary>
        class NavigationContext
        {
            public string Title { get; set; }
            public string SubTitle { get; set; }

            /// <summary>
            /// Adds the string hashes, with a null part contributing zero, so two contexts that
            /// Equals treats as equal always get the same hash.
            /// </summary>
            public override int GetHashCode()
            {
                int hashcode = 0;
                if ( Title != null)
                {
                    hashcode += Title.GetHashCode();
                }
                if ( SubTitle != null)
                {
                    hashcode += SubTitle.GetHashCode();
                }
                return hashcode;
            }

            /// <summary>
            /// Value equality by ordinal comparison of both names; any object that is not a
            /// NavigationContext compares unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if ( obj is NavigationContext)
                {
                    NavigationContext context = obj as NavigationContext;
                    if ( context != null)
                    {
                        return Title == context.Title && SubTitle == context.SubTitle;
                    }
                    else
                    {
                        return this == null;
                    }
                }
                else
                {
                    return false;
                }
            }

            public override string ToString()
            {
                return Title + "," + SubTitle;
            }
        }

        /// <summary>
        /// Context of the current selection. It is null until the first selection, and it is
        /// replaced before each history record so that AddUriIntoManager stores the new context.
        /// </summary>
        private NavigationContext navContext;

        /// <summary>
        /// Items must be loaded before CreateKnownUris, because the known prefixes are read from
        /// the finished item and sub item addresses, including those that SetManualUris and
        /// SetTutorialsUris fill in.
        /// </summary>
        public GetStartedViewModel()
        {
            NavManager = new NavigationManager();
            LoadGetStartedItems();
            CreateKnownUris();
        }

        public List<GetStartedItem> GetStartedItems { get; set; }

        private GetStartedItem selectGetStartedItem;
        public GetStartedItem SelectGetStartedItem
        {
            get
            {
                return selectGetStartedItem;
            }
            // Expects a non-null item. An item with sub items is opened on its first sub item and
            // gets its address from that sub item; otherwise the item's own Uri is used. Assigning
            // the item that is already selected does nothing, because SetGetStartItemInternal
            // returns early on reference equality.
            set
            {
                string subTitle = null;
                string uri = null;
                if (value.SubItems != null && value.SubItems.Any())
                {
                    subTitle = value.SubItems.First().Name;
                }
                else
                {
                    uri = value.Uri;
                }
                SetGetStartItemInternal(value, subTitle, uri);

            }
        }

        private Uri pageSource;
        public Uri PageSource
        {
            get
            {
                return pageSource;
            }
            set
            {
                SetProperty(ref pageSource, value, "PageSource");
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                SetProperty(ref isLoading, value, "IsLoading");
            }
        }

        private bool isTextVisiable;
        public bool IsTextVisiable
        {
            get
            {
                return isTextVisiable;
            }
            set
            {
                SetProperty(ref isTextVisiable, value, "IsTextVisiable");
            }
        }

        private int menuSplitorWidth = 8;
        private Thickness menuExpandPadding;
        public Thickness MenuExpandPadding
        {
            get
            {
                return menuExpandPadding;
            }
            set
            {
                SetProperty(ref menuExpandPadding, value, "MenuExpandPadding");
            }
        }

        public int MenuSplitorWidth
        {
            get
            {
                return menuSplitorWidth;
            }
            set
            {
                SetProperty(ref menuSplitorWidth, value, "MenuSplitorWidth");
            }
        }

        /// <summary>
        /// Culture captured once in LoadGetStartedItems; every address builder below uses it, so a
        /// later culture change is not reflected until a new instance is made.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return cultureInfo; }
        }

        private Brush aboutBackground = NormalAboutMenuBackground;
        public Brush AboutBackground
        {
            get
            {
                return aboutBackground;
            }
            set
            {
                SetProperty(ref aboutBackground, value, "AboutBackground");
            }
        }

        private bool isAboutMenu4WinVisible;
        public bool IsAboutMenu4WinVisible
        {
            get { return isAboutMenu4WinVisible; }
            set
            {
                SetProperty(ref isAboutMenu4WinVisible, value, "IsAboutMenu4WinVisible");
            }
        }

        private bool isBrowserVisiable = true;
        public bool IsBrowserVisiable
        {
            get
            {
                return isBrowserVisiable;
            }
            set
            {
                SetProperty(ref isBrowserVisiable, value, "IsBrowserVisiable");
            }
        }
        
        /// <summary>
        /// Set to 1 when the selected item has sub items and to 0 when it has none, so the whole
        /// sub menu row fades without touching the seven slot properties.
        /// </summary>
        private double opacitySubMenuTitles;
        public double OpacitySubMenuTitles
        {
            get { return opacitySubMenuTitles; }
            set
            {
                SetProperty(ref opacitySubMenuTitles, value, "OpacitySubMenuTitles");
            }
        }

        /// <summary>
        /// The seven visibility, title and selection properties form fixed slots for at most seven
        /// sub items, written only by SetSubItems and SetSelectSubItemInternal.
        /// </summary>
        private bool isSubMenuTitleVisible1 = true;
        public bool IsSubMenuTitleVisible1
        {
            get { return isSubMenuTitleVisible1; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible1, value, "IsSubMenuTitleVisible1");
            }
        }
        private bool isSubMenuTitleVisible2 = true;
        public bool IsSubMenuTitleVisible2
        {
            get { return isSubMenuTitleVisible2; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible2, value, "IsSubMenuTitleVisible2");
            }
        }

        private bool isSubMenuTitleVisible3 = true;
        public bool IsSubMenuTitleVisible3
        {
            get { return isSubMenuTitleVisible3; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible3, value, "IsSubMenuTitleVisible3");
            }
        }

        private bool isSubMenuTitleVisible4 = true;
        public bool IsSubMenuTitleVisible4
        {
            get { return isSubMenuTitleVisible4; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible4, value, "IsSubMenuTitleVisible4");
            }
        }

        private bool isSubMenuTitleVisible5 = true;
        public bool IsSubMenuTitleVisible5
        {
            get { return isSubMenuTitleVisible5; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible5, value, "IsSubMenuTitleVisible5");
            }
        }

        private bool isSubMenuTitleVisible6 = true;
        public bool IsSubMenuTitleVisible6
        {
            get { return isSubMenuTitleVisible6; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible6, value, "IsSubMenuTitleVisible6");
            }
        }

        private bool isSubMenuTitleVisible7 = true;
        public bool IsSubMenuTitleVisible7
        {
            get { return isSubMenuTitleVisible7; }
            set
            {
                SetProperty(ref isSubMenuTitleVisible7, value, "IsSubMenuTitleVisible7");
            }
        }

        private string subMenuTitle1 = string.Empty;
        public string SubMenuTitle1
        {
            get { return subMenuTitle1; }
            set
            {
                SetProperty(ref subMenuTitle1, value, "SubMenuTitle1");
            }
        }
        private string subMenuTitle2 = string.Empty;
        public string SubMenuTitle2
        {
            get { return subMenuTitle2; }
            set
            {
                SetProperty(ref subMenuTitle2, value, "SubMenuTitle2");
            }
        }

        private string subMenuTitle3 = string.Empty;
        public string SubMenuTitle3
        {
            get { return subMenuTitle3; }
            set
            {
                SetProperty(ref subMenuTitle3, value, "SubMenuTitle3");
            }
        }

        private string subMenuTitle4 = string.Empty;
        public string SubMenuTitle4
        {
            get { return subMenuTitle4; }
            set
            {
                SetProperty(ref subMenuTitle4, value, "SubMenuTitle4");
            }
        }

        private string subMenuTitle5 = string.Empty;
        public string SubMenuTitle5
        {
            get { return subMenuTitle5; }
            set
            {
                SetProperty(ref subMenuTitle5, value, "SubMenuTitle5");
            }
        }

        private string subMenuTitle6 = string.Empty;
        public string SubMenuTitle6
        {
            get { return subMenuTitle6; }
            set
            {
                SetProperty(ref subMenuTitle6, value, "SubMenuTitle6");
            }
        }

        private string subMenuTitle7 = string.Empty;
        public string SubMenuTitle7
        {
            get { return subMenuTitle7; }
            set
            {
                SetProperty(ref subMenuTitle7, value, "SubMenuTitle7");
            }
        }

        private bool isSubMenuSelected1;
        public bool IsSubMenuSelected1
        {
            get { return isSubMenuSelected1; }
            set
            {
                SetProperty(ref isSubMenuSelected1, value, "IsSubMenuSelected1");
            }
        }

        private bool isSubMenuSelected2;
        public bool IsSubMenuSelected2
        {
            get { return isSubMenuSelected2; }
            set
            {
                SetProperty(ref isSubMenuSelected2, value, "IsSubMenuSelected2");
            }
        }

        private bool isSubMenuSelected3;
        public bool IsSubMenuSelected3
        {
            get { return isSubMenuSelected3; }
            set
            {
                SetProperty(ref isSubMenuSelected3, value, "IsSubMenuSelected3");
            }
        }

        private bool isSubMenuSelected4;
        public bool IsSubMenuSelected4
        {
            get { return isSubMenuSelected4; }
            set
            {
                SetProperty(ref isSubMenuSelected4, value, "IsSubMenuSelected4");
            }
        }

        private bool isSubMenuSelected5;
        public bool IsSubMenuSelected5
        {
            get { return isSubMenuSelected5; }
            set
            {
                SetProperty(ref isSubMenuSelected5, value, "IsSubMenuSelected5");
            }
        }

        private bool isSubMenuSelected6;
        public bool IsSubMenuSelected6
        {
            get { return isSubMenuSelected6; }
            set
            {
                SetProperty(ref isSubMenuSelected6, value, "IsSubMenuSelected6");
            }
        }

        private bool isSubMenuSelected7;
        public bool IsSubMenuSelected7
        {
            get { return isSubMenuSelected7; }
            set
            {
                SetProperty(ref isSubMenuSelected7, value, "IsSubMenuSelected7");
            }
        }

        /// <summary>
        /// Fills slots in order: with three sub items, slots 1 to 3 become visible with their
        /// names, and slots 4 to 7 are hidden but keep their old titles. Sub items past the seventh
        /// get no slot.
        /// </summary>
        private void SetSubItems(GetStartedItem item)
        {
            if (item != null && item.SubItems != null && item.SubItems.Any())
            {
                OpacitySubMenuTitles = 1;
                // All slots are hidden first so that slots used by a previously selected item with
                // more sub items do not stay visible.
                IsSubMenuTitleVisible7 = IsSubMenuTitleVisible6 = IsSubMenuTitleVisible5 = IsSubMenuTitleVisible4 = IsSubMenuTitleVisible3 = IsSubMenuTitleVisible2 = IsSubMenuTitleVisible1 = false;
                int count = item.SubItems.Count();
                if (count > 0)
                {
                    IsSubMenuTitleVisible1 = true;
                    SubMenuTitle1 = item.SubItems[0].Name;
                    if (count > 1)
                    {
                        IsSubMenuTitleVisible2 = true;
                        SubMenuTitle2 = item.SubItems[1].Name;
                        if (count > 2)
                        {
                            IsSubMenuTitleVisible3 = true;
                            SubMenuTitle3 = item.SubItems[2].Name;
                            if (count > 3)
                            {
                                IsSubMenuTitleVisible4 = true;
                                SubMenuTitle4 = item.SubItems[3].Name;
                                if (count > 4)
                                {
                                    IsSubMenuTitleVisible5 = true;
                                    SubMenuTitle5 = item.SubItems[4].Name;
                                    if (count > 5)
                                    {
                                        IsSubMenuTitleVisible6 = true;
                                        SubMenuTitle6 = item.SubItems[5].Name;
                                        if (count > 6)
                                        {
                                            IsSubMenuTitleVisible7 = true;
                                            SubMenuTitle7 = item.SubItems[6].Name;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no sub items only the opacity changes, so the previous slot visibility and
                // titles stay as they were beneath the hidden row.
                OpacitySubMenuTitles = 0;
            }
        }

        /// <summary>
        /// Null or empty addresses are ignored. Local-scheme addresses raise LocalNavigating and
        /// leave PageSource unchanged; every other address, including pack page addresses, is
        /// parsed and becomes PageSource.
        /// </summary>
        private void NavigatingToTarget(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                if (IsLocalUri(uri))
                {
                    if (LocalNavigating != null)
                    {
                        // The event is raised from a worker thread that marshals back with
                        // Dispatcher.Invoke, so handlers run on the UI thread after the current
                        // call has returned rather than inside it. No subscriber means the local
                        // address is silently dropped.
                        Thread thread = new Thread(delegate()
                        {
                            Thread.Sleep(0);
                            Application.Current.Dispatcher.Invoke(delegate() { LocalNavigating(this, new LocalNavigatingEventAgrs { LocalUri = uri }); });
                        });
                        thread.Start();
                    }
                    return;
                }
                // Must be an absolute address; a relative or malformed string makes the Uri
                // constructor throw UriFormatException.
                Uri target = new Uri(uri);
                // IsLoading is raised only when the target differs from the current page;
                // reloading the same address leaves the loading flag as it was.
                if (pageSource == null || !object.Equals(target, pageSource))
                {
                    IsLoading = true;
                }
                PageSource = target;
            }
        }

        private void NavigatingToResourceTarget(string uri)
        {
            if (LocalNavigating != null)
            {
                LocalNavigating(this, new LocalNavigatingEventAgrs { LocalUri = uri });
                pageSource = new Uri(uri);
            }
        }

        /// <summary>
        /// Skips the work when the named sub item is already selected on the current item;
        /// otherwise it selects it and records it in history.
        /// </summary>
        public void SetSelectSubItem(string name)
        {
            if (SelectGetStartedItem != null &&
                SelectGetStartedItem.SelectSubItem != null &&
                SelectGetStartedItem.SelectSubItem.Name == name)
            {
                return;
            }
            SetSelectSubItemInternal(SelectGetStartedItem, name);
        }

        /// <summary>
        /// Selects the named sub item through the item and uses the sub item's own address, or else
        /// the item's, when no uri is passed. It then records and navigates, and finally marks
        /// exactly one selection slot. A null item makes the call a no-op.
        /// </summary>
        private void SetSelectSubItemInternal(GetStartedItem item, string name, string uri = null, bool isRecordingHistory = true)
        {
            if (item != null)
            {
                item.SetSelectedSubitem(name);
                if (string.IsNullOrEmpty(uri))
                {
                    if (item.SelectSubItem != null && !string.IsNullOrEmpty(item.SelectSubItem.Uri))
                    {
                        uri = item.SelectSubItem.Uri;
                    }
                    else
                    {
                        uri = item.Uri;
                    }
                }
                // The context must be built before AddUriIntoManager, which reads navContext;
                // building it afterwards would file the new address under the previous selection.
                navContext = new NavigationContext { Title = item.Name, SubTitle = item.SelectSubItem != null ? item.SelectSubItem.Name : string.Empty };
                // History replays from Go pass false here so that returning to an earlier page
                // does not push it again.
                if (isRecordingHistory)
                {
                    AddUriIntoManager(uri);
                }
                NavigatingToTarget(uri);
                IsSubMenuSelected1 = IsSubMenuSelected2 = IsSubMenuSelected3 = IsSubMenuSelected4 = IsSubMenuSelected5 = IsSubMenuSelected6 = IsSubMenuSelected7 = false;
                switch (item.IndexSelectSubItem)
                {
                    case 0:
                        IsSubMenuSelected1 = true;
                        break;
                    case 1:
                        IsSubMenuSelected2 = true;
                        break;
                    case 2:
                        IsSubMenuSelected3 = true;
                        break;
                    case 3:
                        IsSubMenuSelected4 = true;
                        break;
                    case 4:
                        IsSubMenuSelected5 = true;
                        break;
                    case 5:
                        IsSubMenuSelected6 = true;
                        break;
                    case 6:
                        IsSubMenuSelected7 = true;
                        break;
                    // An index outside 0 to 6, such as a negative index, or an index past the
                    // seventh sub item, highlights the first slot.
                    default:
                        IsSubMenuSelected1 = true;
                        break;
                }
                Logger.Debug(string.Format("Select sub item {0}, {1}", navContext.Title, navContext.SubTitle), tag);
            }
        }

        /// <summary>
        /// Tests only the entry name of the current context; it throws NullReferenceException if
        /// called before any selection has set navContext.
        /// </summary>
        public bool IsManaulPage()
        {
            return navContext.Title.Contains("Manuals");
        }

        /// <summary>
        /// Formats as entry name, colon, sub entry name, for example a sub entry under Manuals
        /// gives "Ellemex Manuals:" followed by that sub entry's name. It also needs a prior
        /// selection.
        /// </summary>
        public string GetPageTitle()
        {
            return navContext.Title + ":" + navContext.SubTitle;
        }

        /// <summary>
        /// Display names for the ten entries. All GetStarted arrays must keep this order and
        /// length, because LoadGetStartedItems zips them by index and later code uses fixed
        /// positions.
        /// </summary>
        private string[] GetStartedNames()
        {
            return new string[]
            {
                "Ellemex News",
                "Ellemex FAQ",
                "Ellemex Manuals",
                "Ellemex Tutorials",
                "Ellemex Glossary",
                "Ellemex User Forum",
                "Report Issue",
                "About",
                "Search",
                "Feedback"
            };
        }

        /// <summary>
        /// Stable ids used by deep links in SelectGetStartItem(string, string), in the same order
        /// as the names.
        /// </summary>
        public static string[] GetStartedIds()
        {
            return new string[]
            {
                "welcome",
                "faq",
                "manuals", 
                "tutorials", 
                "glossary",
                "forum",
                "reportissue",
                "about",
                "search",
                "feedback"
            };
        }

        /// <summary>
        /// Icon file names per entry; the last three entries have none.
        /// </summary>
        private string[] GetStartedIconNames()
        {
            return new string[]
            {
                "GetStarted_Welcome.png",
                "GetStarted_FAQ.png",
                "GetStarted_Manuals.png",
                "GetStarted_Tutorials.png",
                "GetStarted_Glossary.png",
                "GetStarted_Forum.png",
                "ReportIssue.png",
                "",
                "",
                ""
            };
        }

        /// <summary>
        /// Manuals, Tutorials and Glossary start empty here and are filled in by SetManualUris,
        /// SetTutorialsUris and SetGlossaryUris after the items exist.
        /// </summary>
        private string[] GetStartedUris(CultureInfo ci)
        {
            return new string[]
            {
                GetWelcomeUri(ci),  //Welcome
                GetFAQUri(ci),      //FAQ
                "",                 //Manuals
                "",                 //Tutorials
                "",                 //Glossary
                GetForumUri(ci),     //Forum
                GetReportIssueUri(), //Report issue
                GetAboutUri() ,      //About
                GetSearchUri(),   //Search
                GetFeedbackUri()   //Feedback
            };
        }
        const string welcomeUri = "https://guide.example/category/welcome/?framework=yes&pop=false";
        const string welcomeDeUri = "https://guide.example/category/willkommen/?framework=yes&lang={0}&pop=false";
        /// <summary>
        /// Chooses by the short language code: de uses the German template with the code inserted,
        /// en keeps the default address, and any other code is appended as a langfrom parameter,
        /// for example pt-br gives the default address plus "&amp;langfrom=pt-br".
        /// </summary>
        private string GetWelcomeUri(CultureInfo ci)
        {
            string languagePart2 = GetLanguagePart2(ci);

            string url = welcomeUri;

            switch ( languagePart2)
            {
                case "de":
                    url  = string.Format(welcomeDeUri, languagePart2);
                    break;
                case null:
                case "en":
                    break;
                default:
                    url = url + "&langfrom=" + languagePart2;
                    break;
            }
            return url;
        }

        private const string faqUri = "https://guide.example/";
        /// <summary>
        /// English keeps the bare address plus "?pop=false"; any other code adds a lang parameter
        /// first, so de gives "?lang=de&amp;pop=false".
        /// </summary>
        public static string GetFAQUri(CultureInfo ci)
        {
            string languagePart2 = GetLanguagePart2(ci);
            string url = faqUri;
            // The code is tested as a prefix of "en-US", so the short code en gives the English
            // form.
            if (languagePart2 != null && !"en-US".StartsWith(languagePart2))
            {
                url = url+ "?lang=" + languagePart2;
                url += "&pop=false";
            }
            else
            {
                url += "?pop=false";
            }
            return url;
        }

        private string GetAboutUri()
        {
            return "pack://application:,,,/AboutPage.xaml";
        }

        public const string globalSearchUriTemplate = "https://guide.example/knowhow-search.php?languageCode={0}&content=";
        /// <summary>
        /// Uses the full culture name, for example de-DE. The template ends with an empty content
        /// parameter, so a search term can be appended directly, as GoSearch does.
        /// </summary>
        public string GetSearchUri()
        {
            return string.Format(globalSearchUriTemplate, cultureInfo.Name);
        }

        public string GetReportIssueUri()
        {
            return "pack://application:,,,/ReportIssue/ReportIssueNoLiveGuidePage.xaml";
        }

        private string GetFeedbackUri()
        {
            return "pack://application:,,,/ReportIssue/FeedbackNoLiveGuidePage.xaml";
        }

        /// <summary>
        /// Prefix for addresses handled by LocalNavigating subscribers instead of PageSource; the
        /// comparison in IsLocalUri ignores case.
        /// </summary>
        public const string localScheme = "nkh://";
        const string localPageHost = "page";

        private string GetLocalPageUri(string pageName)
        {
            return localScheme + localPageHost + "/" + pageName;
        }

        /// <summary>
        /// Plain case-insensitive prefix test on the raw string, so no parsing is done and
        /// malformed text after the prefix still counts as local.
        /// </summary>
        public static bool IsLocalUri(string uri)
        {
            return uri.StartsWith(localScheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uri.Scheme has no "://" suffix, so it is matched as a prefix of localScheme; the host
        /// must then equal the page host. The input must parse as an absolute Uri or the
        /// constructor throws.
        /// </summary>
        public static bool IsLocalPageUri(string uri)
        {
            Uri castUri = new Uri(uri);
            if (localScheme.StartsWith(castUri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return castUri.Host.Equals(localPageHost, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        public static string GetLocalPageName(string uri)
        {
            Uri castUri = new Uri(uri);
            if (castUri.Segments.Length > 1)
            {
                return castUri.Segments[1].Trim(new char[]{'/'});
            }
            return null;
        }

        const string forumDeUri = "https://c.getsatisfaction.com/vendor";
        const string forumEnUri = "https://c.getsatisfaction.com/vendor_eng";

        private string[] forumSupportLanguages = new string[] { "de" };

        /// <summary>
        /// Picks the German forum address when the first two letters of the culture name are listed
        /// in forumSupportLanguages, otherwise the English one. The culture name needs at least two
        /// characters.
        /// </summary>
        private string GetForumUri(CultureInfo ci)
        {
            string forumUri = forumEnUri;
            string requestLang = ci.Name.Substring(0, 2);
            if ( forumSupportLanguages.FirstOrDefault( l => l == requestLang)  != null)
            {
                forumUri = forumDeUri;
            }
            return forumUri;
        }

        /// <summary>
        /// Sub item ids per entry, in the same order as the names from GetStartedSubItemNames. Each
        /// inner array must be at least as long as the matching names array, because the load loop
        /// indexes it by the name position.
        /// </summary>
        private string[][] GetStartedSubItemIds()
        {
            string[] subIds0 = new string[]
            {

            };

            string[] subIds1 = new string[]
            {

            };
            string[] manualsSubIds = new string[]
            {
              "nbr",
              "ne",
              "nmh",
              "nr",
              "nv"
            };
            string[] tutorialsSubIds = new string[]
            {
              "nbr",
              "ne",
              "nmh",
              "nr",
              "nv"
            };
            string[] subIds4 = new string[]
            {
            };

            string[] subIds5 = new string[]
            {
            };

            string[] subIdsAbout = new string[]
            {
                "a"
            };
            string[] subIdsSearch = new string[]
            {
                "s"
            };
            string[] subIdsFeedback = new string[]
            {
            };
            return new string[][]
            {
                subIds0, //Welcome
                subIds1, //FAQ
                manualsSubIds, //Manuals
                tutorialsSubIds, //Tutorials
                subIds4, //Glossary
                subIds5, //Forum
                subIds5, //Report issue
                subIdsAbout, //About
                subIdsSearch, //Search
                subIdsFeedback //Feedback
            };
        }

        /// <summary>
        /// Sub item names per entry drive how many sub items each entry gets: Manuals and Tutorials
        /// get five each, About and Search one each, the rest none.
        /// </summary>
        private string[][] GetStartedSubItemNames()
        {
            string[] subNames0 = new string[] { };
            string[] subNames1 = new string[] { };
            string[] subNames2 = new string[] 
            {
                "Ellemex Burning ROM",
                "Ellemex Express",
                "Ellemex MediaHome",
                "Ellemex Recode",
                "Ellemex Video"
            };
            string[] subNames3 = new string[] 
            {
                "Ellemex Burning ROM",
                "Ellemex Express",
                "Ellemex MediaHome",
                "Ellemex Recode",
                "Ellemex Video"
            };
            string[] subNames4 = new string[] { };
            string[] subNames5 = new string[] { };
            string[] subNames6 = new string[] { };
            // About and Search names come from application resources, so a running Application
            // with those keys is required; FindResource throws when a key is missing.
            string[] subNamesAbout = new string[] { Application.Current.FindResource("about") as string };
            string[] subNamesSearch = new string[] { Application.Current.FindResource("search") as string };
            string[] subNamesFeedback = new string[] { };
            return new string[][]
            {
                subNames0, //Welcome
                subNames1, //FAQ
                subNames2, //Manuals
                subNames3, //Tutorials
                subNames4, //Glossary
                subNames5, //Forum
                subNames6, //Report issue
                subNamesAbout, //About
                subNamesSearch, //Search
                subNamesFeedback //Feedback
            };
        }

        /// <summary>
        /// Manuals and Tutorials paths keep a {0} placeholder for the region name, which
        /// SetManualUris and SetTutorialsUris format and prefix with a host. About and Search have
        /// one empty address, so their entry's own Uri is used instead.
        /// </summary>
        private string[][] GetStartedSubItemUris()
        {
            string tutorialLink = GetTutorialsPageName();
            string[] subUris0 = new string[] { };
            string[] subUris1 = new string[]{};
            string[] manualsSubUris = new string[]
            {
                "/EllemexBurningROM/{0}/index.html",
                "/EllemexExpress/{0}/index.html",
                "/EllemexMediaHome/{0}/index.html",
                "/EllemexRecode/{0}/index.html",
                "/EllemexVideo/{0}/index.html"
            };
            string[] tutorialsSubUris = new string[]
            {
                "/EllemexBurningROM/{0}/" + tutorialLink,
                "/EllemexExpress/{0}/" + tutorialLink,
                "/EllemexMediaHome/{0}/" + tutorialLink,
                "/EllemexRecode/{0}/" + tutorialLink,
                "/EllemexVideo/{0}/" + tutorialLink
            };
            string[] subUris4 = new string[] { };
            string[] subUris5 = new string[] { }; //forum
            string[] subUrisAbout = new string[] {""};
            string[] subUrisSearch = subUrisAbout;
            string[] subUrisFeedback = new string[] { }; //feedback
            return new string[][]
            {
                subUris0, //Welcome
                subUris1, //FAQ
                manualsSubUris, //Manuals
                tutorialsSubUris, //Tutorials
                subUris4, //Glossary
                subUris5, //Forum
                subUris5, //Report issue
                subUrisAbout,  //About
                subUrisSearch, //Search
                subUrisFeedback //Feedback
            };
        }

        const string tutorials_pc = "tutorials_pc.html";

        private string GetTutorialsPageName()
        {
            return tutorials_pc;
        }

        /// <summary>
        /// Comma-joined culture names per Manuals sub item for which no localized manual exists;
        /// entries that are null give every sub item an empty string.
        /// </summary>
        private string[][] GetStartedSubItemUnsupportedLanguages()
        {
            string[] subUnsupportedLanguages0 = null; //Welcome
            string[] subUnsupportedLanguages1 = null; //FAQ
            string[] subUnsupportedLanguages2 = new string[]
            {
                "pt-PT",
                "",
                "",
                "pt-PT,pt-BR",
                "pt-PT"
            };
            return new string[][] 
            {
                subUnsupportedLanguages0, //Welcome
                subUnsupportedLanguages1, //FAQ
                subUnsupportedLanguages2, //Manuals
                null, //Tutorials
                null, //Glossary
                null, //Forum
                null, //Report issue
                null, //About
                null, //Search
                null //Feedback
            };
        }

        /// <summary>
        /// Each row is read as a pair: a region name at index 0 replaced by the name at index 1,
        /// with the first matching row winning in SetManualUris.
        /// </summary>
        private string[][] GetLanguagesMap()
        {
            return new string[0][]
                {
                    
                };
        }

        /// <summary>
        /// Builds all items from the parallel arrays, then attaches icons and fills in the
        /// culture-dependent Manuals, Glossary and Tutorials addresses. The order matters because
        /// those Set*Uris methods format the sub item paths created here.
        /// </summary>
        private void LoadGetStartedItems()
        {
            var names = GetStartedNames();
            var ids = GetStartedIds();
            var iconNames = GetStartedIconNames();
            // Must be set before GetStartedUris, whose search address reads the cultureInfo field
            // rather than its parameter.
            cultureInfo = Localize.Instance.GetCurrentCultureInfo();
            var uris = GetStartedUris(cultureInfo);
            GetStartedItems = new List<GetStartedItem>();
            var subItemIds = GetStartedSubItemIds();
            var subItemNames = GetStartedSubItemNames();
            var subItemUris = GetStartedSubItemUris();
            var unsupportedLanguages = GetStartedSubItemUnsupportedLanguages();
            var languagesMap = GetLanguagesMap();

            for (int i = 0; i < names.Length; i++)
            {
                GetStartedItem item = new GetStartedItem()
                {
                    Id = ids[i],
                    Name = names[i],
                    IconName = iconNames[i],
                    Uri = uris[i]
                };
                GetStartedItems.Add(item);
                List<GetStartedSubItem> subItems = new List<GetStartedSubItem>();
                // The sub item count follows the names array; the ids and addresses at the same
                // position are taken from their arrays by the same index.
                for (int j = 0; j < subItemNames[i].Length; j++)
                {
                    subItems.Add(new GetStartedSubItem()
                    {
                        Id = subItemIds[i][j],
                        Name = subItemNames[i][j],
                        Uri = subItemUris[i][j],
                        UnsupportedLanguages = unsupportedLanguages[i] !=null? unsupportedLanguages[i][j]: ""
                    });
                }
                item.SubItems = subItems;
            }
            foreach ( var item in GetStartedItems)
            {
                SetIcon(item);
            }

            SetManualUris(cultureInfo, languagesMap);
            SetGlossaryUris(cultureInfo);
            SetTutorialsUris(cultureInfo);
        }

        /// <summary>
        /// Creates a relative image from the icon name only when the item has no icon yet, so
        /// repeated selections reuse the first image.
        /// </summary>
        private void SetIcon(GetStartedItem item)
        {
            if (item.Icon == null && !string.IsNullOrEmpty(item.IconName))
            {
                string iconUriString = "Resources/Images/" + item.IconName;
                item.Icon = new BitmapImage(new Uri(iconUriString, UriKind.Relative));
            }
        }

        private void SetManualUris(CultureInfo ci, string[][] languagesMap)
        {
            Uri uri = new Uri(GetManualUri(ci));
            string host = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.PathAndQuery.Length);
            foreach (var subItem in GetStartedItems[2].SubItems)
            {
                string name = GetRegionName(ci.Name);
                // Substring test on the comma list: a region of pt-PT on a sub item that lists
                // pt-PT falls back to en-US, giving host plus
                // "/EllemexBurningROM/en-US/index.html".
                if (subItem.UnsupportedLanguages.IndexOf(name) != -1)
                {
                    name = "en-US";
                }
                foreach (var pair in languagesMap)
                {
                    if (pair[0] == name)
                    {
                        name = pair[1];
                        break;
                    }
                }
                subItem.Uri = host + string.Format(subItem.Uri, name);
            }
            // The Manuals entry itself opens the first sub item's finished address.
            GetStartedItems[2].Uri = GetStartedItems[2].SubItems.First().Uri;
        }

        private void SetTutorialsUris(CultureInfo ci)
        {
            string host = GetTutorialsUrl();
            foreach (var subItem in GetStartedItems[3].SubItems)
            {
                string lanRegName = GetRegionName(ci.Name);
                // For example, a region of zh-CN is not in the supported list, so the tutorials
                // path becomes "/EllemexExpress/en-US/tutorials_pc.html" after the host.
                if (!supportedTutorialsLanguages.Any(ln => ln == lanRegName))
                {
                    lanRegName = "en-US";
                }
                subItem.Uri = host + string.Format(subItem.Uri, lanRegName);
            }

            GetStartedItems[3].Uri = GetStartedItems[3].SubItems.First().Uri;
        }

        /// <summary>
        /// Glossary has no sub items, so only the entry's own address is set.
        /// </summary>
        private void SetGlossaryUris(CultureInfo ci)
        {
            GetStartedItems[4].Uri = GetGlossaryUri(ci);
        }

        /// <summary>
        /// Compares only the first firstName.Length characters of each supported name, so "de"
        /// matches the first entry beginning with de; the first match wins, and -1 means no match.
        /// </summary>
        private static int GetLanguageIndex(string firstName)
        {
            for (int i = 0; i < LocalizeSupport.supportedLanguages.Length; ++i)
            {
                if (string.Compare(LocalizeSupport.supportedLanguages[i], 0, firstName, 0, firstName.Length) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private static string GetDefaultLanguage()
        {
            return "en-US";
        }

        /// <summary>
        /// Unknown languages give en-US. Portuguese gives pt plus the lower-case region, for
        /// example "ptbr". Chinese gives "zhcn" for Hans or CN names and "zhtw" otherwise. Any
        /// other language gives the full supported name that matched.
        /// </summary>
        private static string GetLanguage(CultureInfo ci)
        {
            string name = ci.Name.Substring(0, 2);
            int lanIndex = GetLanguageIndex(name);
            if (lanIndex == -1)
            {
                return GetDefaultLanguage();
            }
            else if (name == "pt")
            {
                string regName = null;
                if (LocalizeSupport.supportedLanguages[lanIndex] == ci.Name)
                {
                    regName = LocalizeSupport.supportedLanguages[lanIndex];
                }
                else
                {
                    // When the culture name is not the first Portuguese entry, the entry right
                    // after it is taken, so the supported list must hold the other Portuguese
                    // region next.
                    regName = LocalizeSupport.supportedLanguages[lanIndex + 1];
                }
                name += regName.Substring(3).ToLower();
            }
            else if ( name == "zh")
            {
                string regName = string.Empty;
                if ( ci.Name.EndsWith("Hans") || ci.Name.EndsWith("cn", StringComparison.CurrentCultureIgnoreCase))
                {
                    regName = "cn";
                }
                else
                {
                    regName = "tw";
                }
                name += regName;
            }
            else
            {
                return LocalizeSupport.supportedLanguages[lanIndex];
            }

            return name;
        }

        /// <summary>
        /// Cuts the result of GetLanguage at its first hyphen: "de-DE" gives "de", while "ptbr" and
        /// "zhcn" have no hyphen and stay whole.
        /// </summary>
        private static string GetLanguagePart(CultureInfo ci)
        {
            string lan = GetLanguage(ci);
            int index = lan.IndexOf('-');
            if (index != -1)
            {
                lan = lan.Substring(0, index);
            }
            return lan;
        }

        /// <summary>
        /// Short code used by the welcome and FAQ addresses: unknown gives en, Portuguese gives
        /// "pt-" plus the region in lower case, Chinese gives "zh-hans" or "zh-hant", and other
        /// languages give their two letters.
        /// </summary>
        private static string GetLanguagePart2(CultureInfo ci)
        {
            string name = ci.Name.Substring(0, 2);
            int lanIndex = GetLanguageIndex(name);
            if (lanIndex == -1)
            {
                return GetDefaultLanguage().Substring(0,2);
            }
            else if (name == "pt")
            {
                string regName = null;
                if (LocalizeSupport.supportedLanguages[lanIndex] == ci.Name)
                {
                    regName = LocalizeSupport.supportedLanguages[lanIndex].Substring(3).ToLower();
                }
                else
                {
                    regName = LocalizeSupport.supportedLanguages[lanIndex + 1].Substring(3).ToLower();
                }
            
                name = name +"-"+ regName;
            }
            else if (name == "zh")
            {
                string regName = string.Empty;
                if (ci.Name.EndsWith("Hans") || ci.Name.EndsWith("cn", StringComparison.CurrentCultureIgnoreCase))
                {
                    regName = "Hans".ToLower();
                }
                else
                {
                    regName = "Hant".ToLower();
                }
                name = name + "-" + regName;
            }
            return name;
        }

        /// <summary>
        /// Like GetLanguage, but plain languages give only their two letters, for example "de",
        /// while Portuguese and Chinese keep forms such as "ptbr" or "zhtw".
        /// </summary>
        private static string GetGlossaryLanguage(CultureInfo ci)
        {
            string name = ci.Name.Substring(0, 2);
            int lanIndex = GetLanguageIndex(name);
            if (lanIndex == -1)
            {
                return GetDefaultLanguage().Substring(0,2);
            }
            else if (name == "pt")
            {
                string regName = null;
                if (LocalizeSupport.supportedLanguages[lanIndex] == ci.Name)
                {
                    regName = LocalizeSupport.supportedLanguages[lanIndex];
                }
                else
                {
                    regName = LocalizeSupport.supportedLanguages[lanIndex + 1];
                }
                name += regName.Substring(3).ToLower();
            }
            else if  (name == "zh")
            {
                string regName = string.Empty;
                if (ci.Name.EndsWith("Hans") || ci.Name.EndsWith("cn", StringComparison.CurrentCultureIgnoreCase))
                {
                    regName = "cn";
                }
                else
                {
                    regName = "tw";
                }
                name += regName;
            }
            else
            {
                return LocalizeSupport.supportedLanguages[lanIndex].Substring(0, 2);
            }
            return name;
        }
        public const string manualUriTemplate = "https://s3.guide.example/manuals-{0}.html";
        
        /// <summary>
        /// Inserts the result of GetLanguage into the manual template; the host of this address
        /// also serves as the reference host in SelectGetStartItemByUri and CanWebPageBePrinted.
        /// </summary>
        private string GetManualUri(CultureInfo ci)
        {
            return string.Format(manualUriTemplate, GetLanguage(ci));
        }
        const string glossaryUriTemplate = "https://s3.guide.example/Glossary/glossary-{0}.html";

        private string GetGlossaryUri(CultureInfo ci)
        {
            return string.Format(glossaryUriTemplate, GetGlossaryLanguage(ci));
        }

        /// <summary>
        /// Maps a culture name to a supported region name: unknown gives en-US, Chinese gives its
        /// first three characters plus CN or TW, Portuguese takes the exact entry or the one after
        /// it, and others take the first supported name with the same two letters.
        /// </summary>
        private string GetRegionName(string name)
        {
            int lanIndex = GetLanguageIndex(name.Substring(0, 2));
            if (lanIndex == -1)
            {
                return GetDefaultLanguage();
            }
            if (name.StartsWith("zh") && name.Length > 2)
            {
                string lanpart = name.Substring(0, 3);
                string regionCode = string.Empty;
                if (name.Contains("Hans") || name.IndexOf("cn", StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    regionCode = "cn".ToUpper();
                }
                else
                {
                    regionCode = "tw".ToUpper();
                }
                name = lanpart + regionCode;
            }
            else if (name.StartsWith("pt"))
            {
                if (LocalizeSupport.supportedLanguages[lanIndex] == name)
                {
                    name = LocalizeSupport.supportedLanguages[lanIndex];
                }
                else
                {
                    name = LocalizeSupport.supportedLanguages[lanIndex + 1];
                }
            }
            else
            {
                name = LocalizeSupport.supportedLanguages[lanIndex];
            }
            return name;
        }

        const string tutorialBaseUri = "https://s3.guide.example";
        private string GetTutorialsUrl()
        {
            return tutorialBaseUri;
        }

        /// <summary>
        /// Shared path for every item selection. With sub items and a sub name it delegates to
        /// SetSelectSubItemInternal; otherwise it navigates to the given uri or the item's own Uri.
        /// The icon, the selected item and the sub menu slots are updated first in either case.
        /// </summary>
        private void SetGetStartItemInternal(GetStartedItem value, string subName, string uri = null, bool isRecordingHistory = true, bool isForce2Refresh = false)
        {
            if (value == null)
            {
                return;
            }
            // Reselecting the same instance is ignored unless forced; callers that must load a
            // specific address into the current item, such as searches and deep links, pass true.
            if (!isForce2Refresh && object.ReferenceEquals(selectGetStartedItem, value))
            {
                return;
            }
            SetIcon(value);
            SetProperty(ref selectGetStartedItem, value, "SelectGetStartedItem");
            SetSubItems(value);
            // An item with sub items but no sub name falls through to its own address below.
            if (!string.IsNullOrEmpty(subName) && value.SubItems != null && value.SubItems.Any())
            {
                SetSelectSubItemInternal(value, subName, uri, isRecordingHistory);
                return;
            }
            if (string.IsNullOrEmpty(uri))
            {
                uri = value.Uri;
            }
            navContext = new NavigationContext { Title = value.Name, SubTitle = value.SelectSubItem != null ? value.SelectSubItem.Name : string.Empty };
            if (isRecordingHistory)
            {
                AddUriIntoManager(uri);
            }
            NavigatingToTarget(uri);
            Logger.Debug(string.Format("Select item {0}, {1}", navContext.Title, navContext.SubTitle), tag);
        }

        /// <summary>
        /// Looks up by display name and selects without recording history, since it is only reached
        /// while replaying a history entry through Go.
        /// </summary>
        private void SelectGetStartItem(string name, string subName, string uri)
        {
            var item = GetStartedItems.FirstOrDefault(i => i.Name == name);
            if (item != null)
            {
                SetGetStartItemInternal(item, subName, uri, false);
            }
        }

        /// <summary>
        /// Opens a named entry on its first sub item, using the sub item address when it is
        /// non-empty and otherwise the item's. A uriParameter is appended to that address and also
        /// forces the load, so a second search on an already selected entry still navigates.
        /// </summary>
        public void SelectingGetStartedItem(string name, string uriParameter = null)
        {
            var item = GetStartedItems.FirstOrDefault(i => i.Name == name);
            if (item != null)
            {
                string subName = null;
                string uri = null;
                var subItem = item.SubItems.FirstOrDefault();
                if (subItem != null)
                {
                    subName = subItem.Name;
                    uri = !string.IsNullOrEmpty(subItem.Uri) ? subItem.Uri : item.Uri;
                }
                else
                {
                    uri = item.Uri;
                }
                if (uriParameter!=null)
                {
                    uri += uriParameter;
                }
                SetGetStartItemInternal(item, subName, uri, true, uriParameter!=null);
            }
        }

        /// <summary>
        /// Replays an address inside the current context: with the current entry still selected,
        /// only its sub item is reselected with this address and no history entry is added.
        /// </summary>
        public void GoIntoSelectedGetStartItem(string uri)
        {
            Go(uri, this.navContext);
        }

        /// <summary>
        /// Records an address the browser has already loaded: the backing field is written
        /// directly, so no change notification and no loading flag are raised, then the address is
        /// stored in history under the current context.
        /// </summary>
        public void GoIntoSelectedGetStartItemNoAction(Uri uri)
        {
            pageSource = uri;
            AddUriIntoManager(uri.OriginalString);
        }

        /// <summary>
        /// INavigator entry for history replay. A context for another entry reselects that entry by
        /// name; a context for the current entry reselects the sub item. Neither path records
        /// history, and a context of any other type is ignored.
        /// </summary>
        public void Go(string uri, object context)
        {
            var navContext = context as NavigationContext;
            if (navContext != null)
            {
                if (SelectGetStartedItem != null)
                {
                    if (SelectGetStartedItem.Name != navContext.Title)
                    {
                        SelectGetStartItem(navContext.Title, navContext.SubTitle, uri);
                    }
                    else
                    {
                        SetSelectSubItemInternal(SelectGetStartedItem, navContext.SubTitle, uri, false);
                    }
                }
                else
                {
                    SelectGetStartItem(navContext.Title, navContext.SubTitle, uri);
                }
            }
        }

        /// <summary>
        /// Stores the address with the current navContext and this instance as navigator; the
        /// result is always true.
        /// </summary>
        public bool AddUriIntoManager(string uri)
        {
            NavManager.Add(new NavigationTarget() { Nav = this, Uri = uri, Context = navContext });
            return true;
        }

        /// <summary>
        /// Collects every non-empty item and sub item address, then adds the local error and
        /// browser pages as prefixes, so those pages also count as known.
        /// </summary>
        private void CreateKnownUris()
        {
            knownUris = new List<KeyValuePair<string, HashSet<string>>>();
            AddKnownUris(GetStartedItems);
            AddIgnoreLocalPageUris();
        }

        /// <summary>
        /// Only non-empty addresses are added, which keeps an empty key out of the list, since an
        /// empty key would match every address in IsKnownUri.
        /// </summary>
        private void AddKnownUris(IList<GetStartedItem> items)
        {
            foreach (var item in items)
            {
                if (!string.IsNullOrEmpty(item.Uri))
                {
                    knownUris.Add(new KeyValuePair<string, HashSet<string>>(item.Uri, null));
                }
                if (item.SubItems != null)
                {
                    foreach (var subItem in item.SubItems)
                    {
                        if (!string.IsNullOrEmpty(subItem.Uri))
                        {
                            knownUris.Add(new KeyValuePair<string, HashSet<string>>(subItem.Uri, null));
                        }
                    }
                }
            }
        }

        private void AddIgnoreLocalPageUris()
        {
            knownUris.Add(new KeyValuePair<string, HashSet<string>>(Constants.systemErrorPageUri, null));
            knownUris.Add(new KeyValuePair<string, HashSet<string>>(Constants.httpErrorPageUri, null));
            knownUris.Add(new KeyValuePair<string, HashSet<string>>(Constants.obsoleteBrowserPageUri, null));
        }

        /// <summary>
        /// Finds the first key that is a prefix of the address. With no match, FirstOrDefault
        /// yields a default pair whose null Key makes the result false.
        /// </summary>
        public bool IsKnownUri(string uri)
        {
            var item = knownUris.FirstOrDefault(u => uri.StartsWith(u.Key));
            if (!string.IsNullOrEmpty(item.Key))
            {
                if (item.Value == null)
                {
                    return true;
                }
                // Reached only for a key with a file-name set: the file name is taken from the
                // absolute path, or from the raw string for a relative address, and must be in the
                // set.
                string filename = null;
                Uri parseUri = new Uri(uri);
                if (parseUri.IsAbsoluteUri)
                {
                    filename = System.IO.Path.GetFileName(parseUri.AbsolutePath);
                }
                else
                {
                    filename = System.IO.Path.GetFileName(uri);
                }
                return item.Value.Contains(filename);
            }
            return false;
        }

        /// <summary>
        /// True when the current entry is FAQ or Forum, compared by their display names at
        /// positions 1 and 5; it needs navContext to be set.
        /// </summary>
        private bool IsInTheSameWebSite()
        {
            return navContext.Title == GetStartedNames()[1]//FAQ
                || navContext.Title == GetStartedNames()[5];//Forum
        }

        /// <summary>
        /// Compares only hosts, ignoring case; both forum addresses share one host, so either
        /// language form matches.
        /// </summary>
        public static bool Belong2ForumUri(Uri uri)
        {
            Uri castUri = new Uri(forumDeUri);
            return uri.Host.Equals( castUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matches the FAQ host with an empty or root path and a query that contains "app=".
        /// </summary>
        public static bool IsFAQDymanicUri(Uri uri)
        {
            Uri castUri = new Uri(faqUri);
            return castUri.Host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase)
                    && (uri.AbsolutePath.Length == 0 || uri.AbsolutePath.Length == 1)
                    && uri.Query.Contains("app=");
        }

        private char[] splitor = new char[] { '/' };
        /// <summary>
        /// Opens an entry from a path of ids such as "manuals/nr", which selects the Manuals entry
        /// and its fourth sub item. An unknown entry id does nothing; an unknown or missing sub id
        /// falls back to the first sub item name. An accepted link is forced and not recorded in
        /// history.
        /// </summary>
        public void SelectGetStartItem(string startNameAndSubName, string uri)
        {
            // Empty parts are dropped, so "/manuals/nr/" and "manuals/nr" split the same way.
            var splitItems = startNameAndSubName.Split(splitor, StringSplitOptions.RemoveEmptyEntries);
            if (splitItems.Length == 0)
            {
                return;
            }
            string getStartItemId = splitItems[0];
            var item = GetStartedItems.FirstOrDefault(i => i.Id == getStartItemId);
            if (item == null)
            {
                return;
            }
            string subId = splitItems.Length > 1 ? splitItems[1] : null;
            string subName = null;
            GetStartedSubItem subItem = null;
            if (subId != null)
            {
                subItem = item.SubItems.FirstOrDefault(sub => sub.Id == subId);
                if (subItem != null)
                {
                    subName = subItem.Name;
                }
            }
            // The sub name falls back to the first sub item, but subItem stays null, so the
            // address is then checked against the entry's own address instead of a sub item's.
            if (subName == null && item.SubItems != null && item.SubItems.Any())
            {
                subName = item.SubItems.First().Name;
            }
            
            if (string.IsNullOrEmpty(uri))
            {
                uri = item.Uri;
            }
            // A rejected address is only logged, and the current selection stays as it was.
            if (IsDeepLinkUriLegal(item, subItem, uri))
            {
                SetGetStartItemInternal(item, subName, uri, false, true);
            }
            else
            {
                Logger.Debug(string.Format("Invalid deep link uri {0} uri={1}", startNameAndSubName, uri), tag);
            }
        }

        /// <summary>
        /// An empty address is always accepted. A non-empty one must parse as an absolute Uri, and
        /// is compared with the sub item's address when there is one, otherwise with the entry's.
        /// </summary>
        private bool IsDeepLinkUriLegal(GetStartedItem item, GetStartedSubItem subItem, string uri)
        {
            bool isLegal = false;
            if (!string.IsNullOrEmpty(uri))
            {
                Uri castUri = new Uri(uri);
                // With a sub item, the address is accepted only when both host and scheme equal
                // those of the sub item's address.
                if (subItem != null)
                {
                    Uri castUriSubItem = new Uri(subItem.Uri);
                    if (castUriSubItem.Host != castUri.Host || castUri.Scheme != castUriSubItem.Scheme)
                    {
                        isLegal = false;
                    }
                    else
                    {
                        isLegal = true;
                    }
                }
                else
                {
                    Uri castUriItem = new Uri(item.Uri);
                    if (castUriItem.Host != castUri.Host || castUri.Scheme != castUriItem.Scheme)
                    {
                        isLegal = false;
                    }
                    else
                    {
                        isLegal = true;
                    }
                }
            }
            else
            {
                isLegal = true;
            }
            return isLegal;
        }

        private string[] GetEllemexProductNames()
        {
            return ellemexProducts;
        }

        /// <summary>
        /// Chooses the entry for an address loaded outside the menu. An exact welcome match selects
        /// entry 0 with its own address. The FAQ host forces the FAQ entry with the given address.
        /// The manual host with a deep enough path selects Glossary, Tutorials or Manuals. Anything
        /// else falls back to the welcome entry.
        /// </summary>
        public void SelectGetStartItemByUri(string uri)
        {

            string welcomeUri = GetWelcomeUri(cultureInfo);
            if (uri.Equals(welcomeUri, StringComparison.OrdinalIgnoreCase))
            {
                SetGetStartItemInternal(GetStartedItems[0], null, null, true);
                return;
            }
            string faqUri = GetFAQUri(cultureInfo);
            Uri castFaqUri = new Uri(faqUri);
            Uri castUri = new Uri(uri);
            // Any address on the FAQ host counts as FAQ, whatever its path or query.
            if (castFaqUri.Host == castUri.Host)
            {
                SetGetStartItemInternal(GetStartedItems[1], null, uri, true, true);
                return;
            }
            string manualUri = GetManualUri(cultureInfo);
            Uri castManualUri = new Uri(manualUri);
            // Three or more segments are required: "/Glossary/glossary-de.html" splits into "/",
            // "Glossary/" and the file name, and the trimmed second segment names the folder.
            if ((castManualUri.Host == castUri.Host) && castUri.Segments.Length > 2)
            {
                string folderName = castUri.Segments[1].Trim(splitor);
                if (folderName == "Glossary")
                {
                    SetGetStartItemInternal(GetStartedItems[4], null, uri, true, true);
                    return;
                }

                GetStartedItem startedItem = null;
                if (IsTutorials(uri))
                {
                    startedItem = GetStartedItems[3];
                }
                else
                {
                    startedItem = GetStartedItems[2];
                }

                string subName = startedItem.SubItems[0].Name;

                // The folder name is matched exactly against the product list, for example the
                // Recode folder gives index 3 and thus the fourth sub item. An unlisted folder
                // keeps the first sub item.
                int index = Array.IndexOf(ellemexProducts, folderName);
                if (index != -1)
                {
                    subName = startedItem.SubItems[index].Name;
                }

                SetGetStartItemInternal(startedItem, subName, uri, true, true);
                return;
            }
            SetGetStartItemInternal(GetStartedItems[0], null, null, true);
        }

        private string httpScheme = "http://";
        private string httpsScheme = "https://";
        /// <summary>
        /// Only http and https addresses can print. Their scheme plus host must be the start of the
        /// welcome, FAQ, manual or glossary address for the current culture, and tutorial pages on
        /// the manual or glossary host are excluded.
        /// </summary>
        public bool CanWebPageBePrinted(string uri)
        {
            if (string.IsNullOrEmpty(uri) || (!uri.StartsWith(httpScheme, StringComparison.OrdinalIgnoreCase)
                && !uri.StartsWith(httpsScheme, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            Uri castUri = new Uri(uri);
            // Both scheme forms are built so that an http page on the same host as an https
            // reference address also counts.
            string hostHttp = httpScheme + castUri.Host;
            string httpsHost = httpsScheme + castUri.Host;
            string welcomeUri = GetWelcomeUri(CultureInfo);
            if (welcomeUri.StartsWith(httpsHost, StringComparison.OrdinalIgnoreCase) || welcomeUri.StartsWith(hostHttp, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string faqUri = GetFAQUri(CultureInfo);
            if (faqUri.StartsWith(httpsHost, StringComparison.OrdinalIgnoreCase) || faqUri.StartsWith(hostHttp, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // When the manual host matches, the result is decided here and the glossary test is
            // skipped.
            string manualUri = GetManualUri(CultureInfo);
            if (manualUri.StartsWith(httpsHost, StringComparison.OrdinalIgnoreCase) || manualUri.StartsWith(hostHttp, StringComparison.OrdinalIgnoreCase))
            {
                return !GetStartedViewModel.IsTutorials(uri);
            }
            string glossUri = GetGlossaryUri(CultureInfo);
            return (glossUri.StartsWith(httpsHost, StringComparison.OrdinalIgnoreCase) || glossUri.StartsWith(hostHttp, StringComparison.OrdinalIgnoreCase))
                    && !GetStartedViewModel.IsTutorials(uri);
        }

        /// <summary>
        /// True when the address contains the tutorial page file name anywhere, or when its host
        /// starts with the fixed video host prefix. A string that does not parse as an absolute Uri
        /// gives false.
        /// </summary>
        public static bool IsTutorials(string uri)
        {
            try
            {
                Uri castUri = new Uri(uri);
                
                return uri.IndexOf(tutorials_pc, StringComparison.OrdinalIgnoreCase) != -1 || castUri.Host.StartsWith(Constants.youtube, StringComparison.OrdinalIgnoreCase);
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Blank keywords are ignored; the rest is escaped and appended to the search address, for
        /// example "disc copy" becomes "disc%20copy" after the content parameter.
        /// </summary>
        public void GoSearch(string keyword)
        {
            if ( string.IsNullOrWhiteSpace(keyword))
            {
                return;
            }
            SelectingGetStartedItem("Search", Uri.EscapeDataString(keyword));
        }

        /// <summary>
        /// Returns the text after the search address prefix for the current culture, still escaped,
        /// or null when the address does not start with that prefix.
        /// </summary>
        public string GetSearchContentFromUri(string uri)
        {
            string content = GetSearchUri();
            if ( uri.StartsWith( content))
            {
                return uri.Substring(content.Length);
            }
            return null;
        }
    }
}
