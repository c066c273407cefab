/*
 * Shared LitJson types: the writer context Condition, exporter and importer delegates in untyped
 * and generic forms, member metadata, and a wrapper factory.
 */
using System;
using System.Reflection;

namespace LitJson
{
    enum Condition : int
    {
        InArray = 0,
        InObject = 1,
        NotAProperty = 2,
        Property = 3,
        Value = 4,
    }

    delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    /// <summary>
    /// IsField tells whether Info is read as a field or as a property.
    /// </summary>
    struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool IsField;
        public Type Type;
    }

    public delegate IJsonWrapper WrapperFactory();
}
