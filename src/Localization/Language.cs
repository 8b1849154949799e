/*
 * Language is a serializable pair of a display name and a culture code. GetAllLanguages builds a
 * new list of nine fixed entries on each call. GetAvailableLanguage searches that list and returns
 * the first entry whose name or code matches, or null if none does.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Belrabex.Utilities.Localization
{
	[DataContract]
	public class Language
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Language() { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Language(string language, string languageCode)
		{
			this.Name = language;
			this.Code = languageCode;
		}

		[DataMember]
		public string Name { 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		[DataMember]
		public string Code { 
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 
			[MethodImpl(MethodImplOptions.NoInlining)]
			set; 
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Language GetDefaultLanguage()
		{
			// This returns a new instance each call. It matches the list's UK English entry by
			// value but not by reference, because Language does not override Equals.
			return new Language("UK English", "en-GB");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Languages GetAllLanguages()
		{
			Languages lls = new Languages();

			lls.Add(new Language("Albanian", "sq-AL"));
			lls.Add(new Language("Arabic", "ar-AE"));
			lls.Add(new Language("Bulgarian", "bg-BG"));
			lls.Add(new Language("Chinese", "zh-CN"));
			lls.Add(new Language("Croatian", "hr-HR"));
			lls.Add(new Language("Czech", "cs-CZ"));
			lls.Add(new Language("Danish", "da-DK"));
			lls.Add(new Language("Dutch", "nl-NL"));
			lls.Add(new Language("UK English", "en-GB"));


			return lls;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Language GetAvailableLanguage(string language)
		{
			Languages lls = GetAllLanguages();

			foreach(Language l in lls)
				if(l.Name == language || l.Code == language)
					return l;

			return null;
		}
	}

	public class Languages : System.Collections.Generic.List<Language>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Languages() { }
	}

}
