/*
 * Creates the rule validators used for elements and documents. Element validators come from a
 * private delegate, which the constructor sets to build an XMLElementRuleValidator. Document
 * validators are XMLDocumentRuleValidator instances. Both creation methods are virtual, so a
 * subclass can return other validators.
 */
using ZwXML;

namespace ZwXMLWin
{
    public class ValidatorFactory : IValidatorFactory
    {
        private static readonly string sCurrentCultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
        private ElmValidatorCreator m_elmVCreator;

        public ValidatorFactory()
        {
            // Binds the delegate to the static creator, so CreateElementValidator normally goes
            // through it.
            m_elmVCreator = new ElmValidatorCreator(ValidatorFactory.CreateNormalElementValidator);
        }

        private static IElementValidator CreateNormalElementValidator(Element elm, Document doc)
        {
            return new XMLElementRuleValidator(elm, doc);
        }

        public virtual IElementValidator CreateElementValidator(Element elm, Document doc)
        {
            // If the delegate was never set, this falls back to the same normal element validator.
            if(m_elmVCreator == null)
            {
                return ValidatorFactory.CreateNormalElementValidator(elm, doc);
            }

            return m_elmVCreator(elm, doc);
        }

        public virtual IDocumentValidator CreateDocumentValidator(Document doc)
        {
            return new XMLDocumentRuleValidator(doc);
        }

        /// <summary>
        /// Signature shared by element-validator creators: it takes the element and its document.
        /// </summary>
        private delegate IElementValidator ElmValidatorCreator(Element elm, Document doc);
    }
}
