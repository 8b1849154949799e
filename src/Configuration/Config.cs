using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using log4net;

namespace Belrabex.Utilities.Configuration
{
	public class Config
	{
		/// <summary>
		/// Singleton instance of the <see cref="Config" /> class.
		/// </summary>
		public static readonly Config singleton;

		/// <summary>
		/// Gets or sets the application exceptions.
		/// </summary>
		/// <value>
		/// The application exceptions.
		/// </value>
		public List<PatchingException> ApplicationExceptions { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Config" /> class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Config()
		{
		}

		/// <summary>
		/// The static constructor creates the single instance before its first use. The private
		/// constructor prevents any other instance.
		/// </summary>
		static Config()
		{
			singleton = new Config();
		}

		/// <summary>
		/// Loads from XML: one application exception for each PatchingException element that
		/// carries Name and Version attributes, in document order.
		/// </summary>
		/// <param name="xmlDoc">The XML document.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadFromXML(string xmlDoc)
		{
			ApplicationExceptions = XDocument.Parse(xmlDoc).Descendants("PatchingException")
				.Where(e => e.Attribute("Name") != null && e.Attribute("Version") != null)
				.Select(e => new PatchingException(e.Attribute("Name").Value, e.Attribute("Version").Value))
				.ToList();
		}
	}

	/// <summary>
	/// Two instances are equal when their ThisToString results match, whatever their reference.
	/// </summary>
	public class PatchingException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PatchingException(string name, string version)
		{
			Name = name;
			Version = version;
		}
		public string Name
		{
			get;
			private set;
		}

		public string Version
		{
			get;
			private set;
		}

		/// <summary>
		/// If Version is null or empty then only the name is returned, 
		/// otherwise "Name+Version" will be returned.
		/// </summary>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string ThisToString()
		{
			var retVal = Name;
			// A null Version also appends nothing. Name "Foo" with Version "2" gives "Foo2",
			// because no separator is added.
			if (Version != "")
				retVal += Version;

			return retVal;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is PatchingException))
				return false;
			else if (object.ReferenceEquals(this, obj))
				return true;
			return ((PatchingException)obj).ThisToString() == this.ThisToString();
		}

		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode" /> is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object" />.
		/// </returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			// Hashes the same string Equals compares, so equal instances hash alike.
			return ThisToString().GetHashCode();
		}
	}

	public class OwnerValue
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OwnerValue() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public OwnerValue(string owner, string value)
		{
			Owner = owner;
			Value = value;
		}
		public string Owner { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// Entries are stored as one comma-joined string. An entry containing a comma splits into
	/// several on FromString, and an empty string yields one empty entry.
	/// </summary>
	public class ExceptionList : List<string>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExceptionList() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExceptionList(IEnumerable<string> coll) : base(coll) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return string.Join(",", ToArray());
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ExceptionList FromString(string toString)
		{
			// Splitting on commas reverses ToString, e.g. "a,b" becomes ["a","b"].
			return new ExceptionList(toString.Split(new char[] { ',' }));
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object FromEnumerable(IEnumerable<string> o)
		{
			return new ExceptionList(o);
		}
	}
}
