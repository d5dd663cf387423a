/*
 * Holds an optional value type as a boxed object, where null means "no value", so that the default
 * struct is empty. Protobuf reaches it through the Box property, which wraps the value in a class.
 * XML reads and writes plain text or an xsi:nil marker. Comparison against a bare T treats an
 * empty instance as unequal to every value.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using ProtoBuf;

namespace Nullables
{
	[ProtoContract]
	public struct NullableValue<T> : IXmlSerializable where T : struct
	{
		private object boxedValue;

		[ProtoContract]
		public class NullableBox
		{
			[ProtoMember(1)]
			public T Value;
		}

		/// <summary>
		/// The getter returns null when empty, so protobuf writes no box; the setter maps a null
		/// box back to empty.
		/// </summary>
		[ProtoMember(1)]
		public NullableValue<T>.NullableBox Box
		{
			get
			{
				if (HasValue())
				{
					NullableValue<T>.NullableBox box = new NullableValue<T>.NullableBox();
					box.Value = GetValue();
					return box;
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					boxedValue = null;
					return;
				}
				boxedValue = value.Value;
			}
		}

		/// <summary>
		/// A null T? boxes to null, so this gives an empty instance.
		/// </summary>
		public NullableValue(T? value)
		{
			boxedValue = value;
		}

		public bool HasValue()
		{
			return this.boxedValue != null;
		}
		
		public static NullableValue<T> Empty()
		{
			return default(NullableValue<T>);
		}
		
		public T? GetNullable()
		{
			T? result = null;
			if (boxedValue != null)
			{
				result = new T?((T)boxedValue);
			}
			return result;
		}
		
		public void SetNullable(T? value)
		{
			boxedValue = value;
		}
		
		/// <summary>
		/// Throws when empty, because null cannot be unboxed to T; call HasValue first or use
		/// GetValueOrDefault.
		/// </summary>
		public T GetValue()
		{
			return (T)boxedValue;
		}
		
		public void SetValue(T value)
		{
			boxedValue = value;
		}
		
		public XmlSchema GetSchema()
		{
			return null;
		}
		
		/// <summary>
		/// Parses only bool and int; any other T throws. xsi:nil="true" gives an empty value, and
		/// the final Read moves past the element.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			string attribute = reader.GetAttribute("xsi:nil");
			if (string.IsNullOrEmpty(attribute) || attribute != "true")
			{
				string value = reader.ReadString();
				if (typeof(T) == typeof(bool))
				{
					boxedValue = bool.Parse(value);
				}
				else if (typeof(T) == typeof(int))
				{
					boxedValue = int.Parse(value);
				}
				else
				{
					throw new NotImplementedException("MagicNullable<T> cannot handle type T " + typeof(T));
				}
			}
			else
			{
				boxedValue = null;
			}
			reader.Read();
		}
		
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			if (boxedValue == null)
			{
				writer.WriteAttributeString("xsi:nil", "true");
				return;
			}
			writer.WriteString(this.boxedValue.ToString());
		}

		/// <summary>
		/// Only another NullableValue&lt;T&gt; can be equal; two empty instances are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return !object.ReferenceEquals(null, obj) && obj.GetType() == typeof(NullableValue<T>) && this.EqualsValue((NullableValue<T>)obj);
		}

		public override int GetHashCode()
		{
			return (this.boxedValue != null) ? this.boxedValue.GetHashCode() : 0;
		}
		
		public bool EqualsValue(NullableValue<T> other)
		{
			return object.Equals(other.boxedValue, this.boxedValue);
		}
		
		public T GetValueOrDefault()
		{
			if (HasValue())
			{
				return (T)this.boxedValue;
			}
			return default(T);
		}
		
		public void Clear()
		{
			boxedValue = null;
		}
		
		/// <summary>
		/// An empty instance never equals any T, so == is false and != is true.
		/// </summary>
		public static bool operator ==(NullableValue<T> left, T right)
		{
			return left.HasValue() && left.GetValue().Equals(right);
		}
		
		public static implicit operator NullableValue<T>(T value)
		{
			return new NullableValue<T>(new T?(value));
		}
		
		public static bool operator !=(NullableValue<T> left, T right)
		{
			return !left.HasValue() || !left.GetValue().Equals(right);
		}
	}
}
