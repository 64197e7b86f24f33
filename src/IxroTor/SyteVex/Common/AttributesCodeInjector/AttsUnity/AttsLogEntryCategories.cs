/*
 * Holds a dictionary from string keys to string sequences; the constructor creates it empty, and
 * the private setter means only this class can replace it.
 */
using System.Collections.Generic;
using IxroTor.SyteVex.Common.AttributesCodeInjector.Interfaces;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity
{
    public class AttsLogEntryCategories : IAttsLogEntryCategories
    {
        public Dictionary<string, IEnumerable<string>> Categories { get; private set; }

        public AttsLogEntryCategories()
        {
            Categories = new Dictionary<string, IEnumerable<string>>();
        }
    }
}
