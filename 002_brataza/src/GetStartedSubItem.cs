/*
 * One product entry under a Get Started item (Manuals, Tutorials, About, Search): its id for deep
 * links, its display name shown in the sub menu, its address and the comma-joined culture names
 * for which it has no localized page.
 */
namespace brataza {

    public class GetStartedSubItem {

        public GetStartedSubItem() { }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
        public string UnsupportedLanguages { get; set; }

    }
}
