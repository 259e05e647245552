using System.Collections.Generic;
using System.Runtime.Serialization;
using brataza.Helper;

namespace brataza.Translator.Model
{
    public class RawDataItem
    {
        public string Text { set; get; }
        public string To { set; get; }
        public RawDataItem(string text, string to)
        {
            Text = text;
            To = to;
        }
    }


    public class RawData
    {
        public IList<RawDataItem> Items { set; get; } = new List<RawDataItem>();

        public RawDataJsonBody Body { set; get; }
        public RawData()
        {
        }
        public RawData(IList<RawDataItem> items)
        {
            this.Items = items;
        }
        public RawDataJsonBody GenerateJsonBody()
        {
            RawDataJsonBody body = new RawDataJsonBody();
            foreach (var item in Items)
            {
                if (Commons.IsNull(item) || Commons.IsNullOrWhiteSpace(item.Text))
                    continue;

                var bodyText = new TextItem(item.Text);
                body.Add(bodyText);
            }

            return body;
        }
    }

    [CollectionDataContract]
    public class RawDataJsonBody : List<TextItem>
    {
    }

    [DataContract]
    public class TextItem
    {
        [DataMember]
        public string Text { set; get; }

        public TextItem(string text)
        {
            Text = text;
        }
    }
}
