/*
 * Two serializable generic structs, each wrapping one public field that holds a key or a value.
 */
using System;

namespace IxroTor.SyteVex.Common.FileProcessor.Structs
{
    [Serializable()]
    public struct XmlDictionaryKey<TKey>
    {
        public TKey Key;
    }

    [Serializable()]
    public struct XmlDictionaryValue<TValue>
    {
        public TValue Value;
    }
}
