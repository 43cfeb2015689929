using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EngineCore.Common.Serialization
{
    /// <summary>
    /// XML view of a list of abstract-type objects: XmlSerializer on .NET Core cannot put
    /// AbstractXmlSerializer&lt;T&gt; items into a List&lt;T&gt;, so containers expose this view
    /// instead. It shows the list's items wrapped, and items added to it go into the list.
    /// </summary>
    public class AbstractXmlList<T> : Collection<AbstractXmlSerializer<T>> where T : class
    {
        private List<T> m_target;

        public AbstractXmlList()
            : this(new List<T>())
        {
        }

        public AbstractXmlList(List<T> target)
            : base(target.ConvertAll(item => new AbstractXmlSerializer<T>(item)))
        {
            m_target = target;
        }

        protected override void InsertItem(int index, AbstractXmlSerializer<T> item)
        {
            base.InsertItem(index, item);
            m_target.Add(item);
        }
    }
}
