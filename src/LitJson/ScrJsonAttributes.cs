using System;
using System.Collections.Generic;

namespace LitJson {

	// Позволяет игнорировать поля при сериализации и десериализации.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnore : System.Attribute
	{
        // По умолчанию игнорируется при сериализации и десериализации
		public JsonIgnore() { Usage = JsonIgnoreWhen.Serializing | JsonIgnoreWhen.Deserializing; }
        // Указание условий игнорирования
		public JsonIgnore(JsonIgnoreWhen usage) { Usage = usage; }
        // Условия игнорирования
		public JsonIgnoreWhen Usage { get; private set; }
	}

    // Позволяет игнорировать множество полей класса при сериализации и десериализации.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class JsonIgnoreMember : System.Attribute
	{
		/// <summary>
		/// The params array is reused as a collection so both constructors share one path.
		/// </summary>
		public JsonIgnoreMember(params string[] members)
			: this(members as ICollection<string>) {}
		/// <summary>
		/// Duplicate names collapse in the set, and null members makes the HashSet constructor
		/// throw.
		/// </summary>
		public JsonIgnoreMember(ICollection<string> members) { Members = new HashSet<string>(members); }
		public HashSet<string> Members { get; private set; }
	}

    // Токен для явного указания необходимости сериализации и десериализации поля
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonInclude : System.Attribute
	{
		/// <summary>
		/// Carries no data; its presence on a member is the whole signal.
		/// </summary>
		public JsonInclude() { }
	}

    // Токен, позволяющий указывать альтернативные имена для полей/свойств при сериализации и десериализации.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonAlias : System.Attribute
	{
		/// <summary>
		/// Both values are fixed at construction. By default only the alias is flagged, and the
		/// original name is not accepted.
		/// </summary>
		public JsonAlias(string aliasName, bool acceptOriginalName = false)
		{
			Alias = aliasName;
			AcceptOriginal = acceptOriginalName;
		}

		public string Alias { get; private set; }
		public bool AcceptOriginal { get; private set; }
	}
}
