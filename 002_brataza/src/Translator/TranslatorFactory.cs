namespace brataza.Translator
{
    /// <summary>
    /// TranslatorFactory is responsible for providing translator
    /// </summary>
    public class TranslatorFactory
    {
        public enum Supplier
        {
            Google,
            Microsoft,
            Amazon,
        }


        public static ITranslator Create(Supplier supplier)
        {
            ITranslator translator = null;
            switch (supplier)
            {
                case Supplier.Microsoft:
                    translator = new MSTranslator();
                    break;
            }

            return translator;
        }
    }
}
