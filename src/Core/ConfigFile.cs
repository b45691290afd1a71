using System;
using System.IO;
using System.Text;
using System.Collections;

namespace Core {
public class ConfigFile {
	#region Public Types
	/// <summary>
	/// Attribute Definition
	/// </summary>
	public class Attribute {
		public string Name;
		public string Value;
		public Attribute(string Name, string Value) {
			this.Name  = Name;
			this.Value = Value;
		}
	}
	#endregion

	#region AttributeList
	/// <summary>
	/// Contains a list of atrributes.
	/// </summary>
	public class AttributeList {
		private ArrayList List = new ArrayList();
		
		/// <summary>
		/// Returns the number of attributes
		/// </summary>
		public int Count {
			get {
				return List.Count;
			}
		}

		/// <summary>
		/// Adds a new attribute.
		/// </summary>
		/// <param name="Name"> Name of this attribute </param>
		/// <param name="Value"> Value of this attribute </param>
		public void Add(string Name, string Value)  {
			List.Add(new Attribute(Name, Value));
		}
		
		/// <summary>
		/// Removes an attribute.
		/// </summary>
		/// <param name="Name"> Attribute to remove </param>
		public void Remove(string Name) {
			for(int i=0; i<List.Count; i++) {
				if(((Attribute)List[i]).Name == Name) {
					List.RemoveAt(i);
					break;
				}
			}
		}

		public void Clear() {
			List.Clear();
		}
		
		/// <summary>
		/// Searches for an attribute with the specified name.
		/// </summary>
		/// <param name="Name"> Attribute to find </param>
		/// <returns> the attribute found </returns>
		public Attribute Find(string Name) {
			for(int i=0; i<List.Count; i++) {
				if(((Attribute)List[i]).Name == Name) {
					return (Attribute)List[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets the specified attribute.
		/// </summary>
		public Attribute this[int Index]  {
			get {
				// An index out of range returns null rather than throwing.
				if(Index < 0 || Index >= List.Count) {
					return null;
				}
				return (Attribute)List[Index];
			}
		}
	}
	#endregion
	
	#region SectionList
	/// <summary>
	/// Contains a list of sections.
	/// </summary>
	public class SectionList 
	{
		private ArrayList List = new ArrayList();
		
		/// <summary>
		/// Returns the number of sections
		/// </summary>
		public int Count {
			get {
				return List.Count;
			}
		}

		/// <summary>
		/// Adds a new section.
		/// </summary>
		/// <param name="Name"> Name of this section </param>
		public void Add(string Name) {
			List.Add(new Section(Name));
		}
		/// <summary>
		/// Removes a section.
		/// </summary>
		/// <param name="Name"> Section to remove </param>
		public void Remove(string Name) {
			for(int i=0; i<List.Count; i++) {
				if(((Section)List[i]).Name == Name) {
					List.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Clears all the sections.
		/// </summary>
		public void Clear() {
			List.Clear();
		}

		/// <summary>
		/// Searches for a section with the specified name.
		/// </summary>
		/// <param name="Name"> Name to find </param>
		/// <returns> the section found </returns>
		public Section Find(string Name) {
			for(int i=0; i<List.Count; i++) {
				if(((Section)List[i]).Name == Name) {
					return (Section)List[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets the specified section.
		/// </summary>
		public Section this[int Index] {
			get	{
				if(Index < 0 || Index >= List.Count) {
					return null;
				}
				return (Section)List[Index];
			}
		}
	}
	#endregion
	//---------------------------------------------------------------------
	#region Public Types
	public class Section {
		public string Name;
		public AttributeList Attributes = new AttributeList();
		public Section(string Name) {
			this.Name = Name;
		}
	}
	#endregion

	/// <summary>
	/// An attribute name may use only these characters. Any other character, including inner
	/// spaces, rejects the whole file.
	/// </summary>
	private const string AttributeCharset = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_-.#";

	#region Public Fields
	public SectionList Sections = new SectionList();
	public string CommentCharacters = "#";
	#endregion
	//---------------------------------------------------------------------
	#region Public Methods
	/// <summary>
	/// Dumps all the sections and their attributes to a string.
	/// </summary>
	/// <returns> an string containing the sections and their
	/// attributes </returns>
	public string Dump() {
		string result = "";
		for(int i=0; i<Sections.Count; i++) {
			Section section = Sections[i];
			result += "[" + section.Name + "]";
			for(int j=0; j<section.Attributes.Count; j++) {
				Attribute attr = section.Attributes[j];
				// There are no line breaks between entries, so the result reads as one line.
				result += "  " + attr.Name  + " = " + attr.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Converts textual values (ex: \n for a new line) to readable ones
	/// </summary>
	/// <param name="Value"> string to convert </param>
	/// <returns> always returns Value </returns>
	private string ConvertTextualValue(string Value) {
		// Only the two-character sequence \n is expanded. Other backslash sequences are kept
		// literally.
		Value = Value.Replace("\\n", Environment.NewLine);
		return Value;
	}

	/// <summary>
	/// Convert special textual representation to their real values.
	/// </summary>
	public void ConvertTextualValues() {
		for(int i=0; i<Sections.Count; i++) {
			Section section = Sections[i];
			for(int j=0; j<section.Attributes.Count; j++) {
				Attribute attr = section.Attributes[j];
				attr.Value = ConvertTextualValue(attr.Value);
			}
		}
	}

	//-----------------------------------------------
	/// <summary>
	/// Writes sections and their attributes to the specified file.
	/// </summary>
	/// <param name="Filename"> File to write </param>
	/// <returns> true if the file was written, false if something
	/// bad happended </returns>
	public bool WriteFile(string Filename, Encoding Encoding) {
		StreamWriter file;
		
		try {
			file = new StreamWriter(Filename, false, Encoding);
		}
		catch(Exception e) {
			Log.Instance.WriteLine(e.ToString());
			return false;
		}
		
		// This line starts with '#'. It is treated as a comment on reading back only while
		// CommentCharacters contains '#'.
		file.WriteLine("# file written on " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
		file.WriteLine();
		
		// The unnamed main section is written first and without a header, wherever it stands in
		// Sections, so reading the file back puts its attributes into section 0 again.
		Section main = Sections.Find("");
		for(int i=-1; i<Sections.Count; i++) {
			Section section = (i < 0) ? main : Sections[i];
			if(section == null || (i >= 0 && section == main)) {
				continue;
			}
			
			if(section.Name != "") {
				file.WriteLine("[" + section.Name + "]");
			}
			
			for(int j=0; j<section.Attributes.Count; j++) {
				// A value with leading or trailing spaces, or with a leading quote, is written in
				// quotes, so it reads back the same.
				string value = section.Attributes[j].Value;
				if(value != null && (value.Trim() != value || value.StartsWith("\""))) {
					value = "\"" + value + "\"";
				}
				file.WriteLine(section.Attributes[j].Name + " = " + value);
			}
			file.WriteLine();
		}

		file.Close();
		return true;
	}

	public bool WriteFile(string Filename) {
		// Code page 1252 is used for both the read and write defaults, so files round-trip with
		// the same encoding.
		return WriteFile(Filename, Encoding.GetEncoding(1252));
	}

	//-----------------------------------------------
	/// <summary>
	/// Reads sections and their attributes from a string.
	/// </summary>
	/// <param name="StringIn"> String to read </param>
	/// <returns> true if the string was read, false if something
	/// bad happended </returns>
	public bool ReadString(string StringIn) {
		// Splitting on '\n' alone leaves any '\r' at line ends; the Trim below removes it, so CRLF
		// text parses the same as LF text.
		string[] lines = StringIn.Split('\n');
		string line;
		int length;
		
		Sections.Clear();
		
		// first and main section
		Sections.Add("");
		
		int	currentSection = 0;
		int	lineCount = 0;

		// parse all the lines until we reach the end of the string
		for(int l=0; l < lines.Length; l++){
			lineCount++;
			line = lines[l];
			if(line == null) {
				break;
			}

			// trim spaces
			line = line.Trim();
			length = line.Length;
			if(length == 0) {
				continue;
			} else {
				// Only the first character is tested, so comments must take a whole line. A '#'
				// after a value stays part of that value.
				if(CommentCharacters.IndexOf(line[0]) >= 0) {
					continue;
				}
			}
			
			// search for data
			if(line[0] == '[') {
				if(line[length-1] != ']') {
					Log.Instance.WriteLine("error at line " + lineCount + ": missing section end tag ']'");
					// Every parse error clears all sections, so a failed read never leaves
					// half-loaded data behind. Get then returns null even for the main section.
					Sections.Clear();
					return false;
				}
				
				// Length is at least 2 here, since a one-character "[" line fails the ']' check
				// above. "[ net ]" gives the section name "net".
				string section = line.Substring(1, length-2).Trim();
				Sections.Add(section);
				// The indexes line up because section 0 is the unnamed main section and every
				// header appends exactly one more. A repeated header adds a second section with
				// the same name, and Find only ever returns the first one.
				currentSection++;
			}
			else {
				// parse attribute

				int posEqual = line.IndexOf("=");
				if(posEqual < 0) {
					Log.Instance.WriteLine("error at line " + lineCount + ": missing '=' tag");
					Sections.Clear();
					return false;
				}
				
				// The split is on the first '=', so "a = b=c" gives the name "a" and the value
				// "b=c". An empty name such as "= x" passes the charset check, because the loop
				// has no characters to test.
				string attr  = line.Substring(0, posEqual).Trim();
				string value = line.Substring(posEqual+1).Trim();
				
				// is there a quote ? if yes, remove it
				if(value.Length>0 && value[0]=='"') {
					// A lone '"' has length 1 and is rejected here. The value "" has length 2 and
					// becomes an empty string.
					if(value.Length<2) {
						Log.Instance.WriteLine("error at line " + lineCount + ": quote not closed: '" + value + "'");
						Sections.Clear();
						return false;
					}
					if(value[value.Length-1]!='"') {
						Log.Instance.WriteLine("error at line " + lineCount + ": quote not closed at end of string: '" + value + "'");
						Sections.Clear();
						return false;
					}
					// Only one pair of outer quotes is removed. Inner quotes stay as they are, and
					// there is no escape handling.
					value = value.Substring(1,value.Length-2);
				}
				
				// check if attribute is valid
				foreach(char ch in attr) {
					if(AttributeCharset.IndexOf(ch) < 0) {
						Log.Instance.WriteLine("error at line " + lineCount + ": invalid characters for attribute: '" + attr + "'");
						Sections.Clear();
						return false;
					}
				}
				
				// add an attribute to the current section
				Sections[currentSection].Attributes.Add(attr, value);
			}
		}
		
		return true;
	}

	//-----------------------------------------------
	/// <summary>
	/// Reads sections and their attributes from the specified file.
	/// </summary>
	/// <param name="Filename"> File to read </param>
	/// <returns> true if the file was read, false if something
	/// bad happended </returns>
	public bool ReadFile(string Filename, Encoding Encoding) {
		string line;
		int	length;
		StreamReader file;
		
		try {
			file = new StreamReader(Filename, Encoding);
		}
		catch(Exception e) {
			Log.Instance.WriteLine(e.ToString());
			return false;
		}

		Sections.Clear();
		
		// first and main section
		Sections.Add("");
		
		int	currentSection = 0;
		int	lineCount = 0;

		// parse all the lines until we reach the end of the file
		do {
			// A StreamReader returns null only at the end of the stream, which is the only way out
			// of this loop on success.
			line = file.ReadLine();
			
			lineCount++;
			if(line == null) {
				break;
			}

			// trim spaces
			line = line.Trim();
			length = line.Length;
			if(length == 0) {
				continue;
			}
			else {
				if(CommentCharacters.IndexOf(line[0]) >= 0) {
					continue;
				}
			}
			
			// search for data
			if(line[0] == '[') {
				if(line[length-1] != ']') {
					Log.Instance.WriteLine("error at line " + lineCount + ": missing section end tag ']'");
					Sections.Clear();
					file.Close();
					return false;
				}
				
				string section = line.Substring(1, length-2).Trim();
				Sections.Add(section);
				currentSection++;
			}
			else {
				// parse attribute

				int posEqual = line.IndexOf("=");
				if(posEqual < 0) {
					Log.Instance.WriteLine("error at line " + lineCount + ": missing '=' tag");
					Sections.Clear();
					file.Close();
					return false;
				}
				
				string attr  = line.Substring(0, posEqual).Trim();
				string value = line.Substring(posEqual+1).Trim();
				
				// is there a quote ? if yes, remove it
				if(value.Length>0 && value[0]=='"') {
					if(value.Length<2) {
						Log.Instance.WriteLine("error at line " + lineCount + ": quote not closed: '" + value + "'");
						Sections.Clear();
						file.Close();
						return false;
					}
					if(value[value.Length-1]!='"') {
						Log.Instance.WriteLine("error at line " + lineCount + ": quote not closed at end of string: '" + value + "'");
						Sections.Clear();
						file.Close();
						return false;
					}
					value = value.Substring(1,value.Length-2);
				}
				
				// check if attribute is valid
				foreach(char ch in attr) {
					if(AttributeCharset.IndexOf(ch) < 0) {
						Log.Instance.WriteLine("error at line " + lineCount + ": invalid characters for attribute: '" + attr + "'");
						Sections.Clear();
						file.Close();
						return false;
					}
				}
				
				// add an attribute to the current section
				Sections[currentSection].Attributes.Add(attr, value);
			}
		} while(true);
		
		file.Close();
		return true;
	}

	public bool ReadFile(string Filename) {
		return ReadFile(Filename, Encoding.GetEncoding(1252));
	}
		
	//---------------------------
	/// <summary>
	/// Gets the value of a specified attribute.
	/// </summary>
	/// <param name="SectionName"> Name of the section containing the attribute.
	/// The default section has no name. </param>
	/// <param name="AttributeName"> The attribute name. </param>
	/// <returns> returns the value of this attribute if the attribute exists,
	/// else retunrs NULL </returns>
	public string Get(string SectionName, string AttributeName) {
		Section section = Sections.Find(SectionName);
		if(section != null) {
			Attribute attr = section.Attributes.Find(AttributeName);
			if(attr != null) {
				return attr.Value;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Sets/adds an attribute with a value.
	/// </summary>
	/// <param name="SectionName"> Name of the section containing the attribute.
	/// The default section has no name. </param>
	/// <param name="AttributeName"> Name of the attribute to add or modify. </param>
	/// <param name="AttributeValue"> Value of the attribute. </param>
	public void Set(string SectionName, string AttributeName, string AttributeValue) {
		Section section = Sections.Find(SectionName);
		// A missing section is created on demand. Since Sections.Add appends, the new section is
		// the last item in the list.
		if(section == null) {
			Sections.Add(SectionName);
			section = Sections[Sections.Count-1];
		}
		Attribute attr = section.Attributes.Find(AttributeName);
		if(attr == null) {
			section.Attributes.Add(AttributeName, AttributeValue);
		}
		else {
			attr.Value = AttributeValue;
		}
	}
	
	/// <summary>
	/// Unsets (delete) a specified attribute.
	/// </summary>
	/// <param name="SectionName"> Section to modify.
	/// If SectionName is null, this method removes all the
	/// attributes of all the sections. </param>
	/// <param name="AttributeName"> Attribute to remove
	/// If AttributeName is null, this method remove all attributes
	/// of the section specified by SectionName </param>
	public void Unset(string SectionName, string AttributeName) {
		if(SectionName == null) {
			// Clearing with a null section name also removes the unnamed main section, so
			// Sections.Count becomes 0. A later Set with "" adds it back at the end.
			Sections.Clear();
		}
		else if(AttributeName == null) {
			Section section = Sections.Find(SectionName);
			if(section != null) {
				section.Attributes.Clear();
			}
		}
		else {
			Section section = Sections.Find(SectionName);
			if(section != null) {
				section.Attributes.Remove(AttributeName);
			}
		}
	}
	#endregion
}}
