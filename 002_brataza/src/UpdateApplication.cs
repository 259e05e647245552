/*
 * Holds an Id and a Name string, each a plain property over its own field, with no checks.
 */
namespace brataza
{
    class UpdateApplication
    {
        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
