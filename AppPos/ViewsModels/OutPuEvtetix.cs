/*
 * Wraps a list of result entries with a DataEvtetix summary.
 */
using System.Collections.Generic;

namespace AppPos.ViewsModels
{
    public class OutPuEvtetix
    {
        public List<ItemElement> ListElement { get; set; }
        public DataEvtetix dataEvtetix = new DataEvtetix();
    }
}
