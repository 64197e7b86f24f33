/*
 * Holds the map from category keys to lists of logging category names.
 */
using System.Collections.Generic;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.Interfaces
{
    public interface IAttsLogEntryCategories
    {
        Dictionary<string, IEnumerable<string>> Categories { get; }
    }
}
