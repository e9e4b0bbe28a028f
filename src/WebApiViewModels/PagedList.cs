using System.Collections.Generic;

namespace WebApiViewModels
{
    /// <summary>
    /// One page of a longer list; Items is empty past the last page.
    /// </summary>
    public class PagedList<T>
    {
        public List<T> Items { get; set; } = new List<T>();
    }
}
