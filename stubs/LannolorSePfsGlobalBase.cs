// Stand-in for the maker's LANNOLOR.SetupEditorEx.Data library: the base of PFS set-up files,
// with just the members ToolInputPfsFile calls. It reads the PFS text itself:
// [Name] ... EndSect  // Name, keyword = p1, p2, ..., 'strings', |file names|, // comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LANNOLOR.SetupEditorEx.Data
{
    public class LannolorSePfsGlobalBase
    {
        private class PfsSection
        {
            public string Name;
            public List<PfsSection> Sections = new List<PfsSection>();
            public List<KeyValuePair<string, List<string>>> Keywords = new List<KeyValuePair<string, List<string>>>();
        }

        // a handle is the position of a read section in this list, counted from 1
        private readonly List<PfsSection> _sections = new List<PfsSection>();
        private string _folder = String.Empty;

        /// <summary>name of the file's top section</summary>
        public string TargetName { get; set; }

        public void Load(string fileName)
        {
            _sections.Clear();
            _folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            PfsSection root = new PfsSection();
            Stack<PfsSection> open = new Stack<PfsSection>();
            open.Push(root);
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                List<string> parts = _Split(rawLine);
                string line = parts[0].Trim();
                if (line.Length == 0)
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    PfsSection section = new PfsSection { Name = line.Substring(1, line.Length - 2).Trim() };
                    open.Peek().Sections.Add(section);
                    open.Push(section);
                }
                else if (line.StartsWith("EndSect"))
                {
                    if (open.Count == 1)
                        throw new Exception(String.Format("EndSect without a section in {0}", fileName));
                    open.Pop();
                }
                else
                {
                    int equal = line.IndexOf('=');
                    if (equal < 0)
                        throw new Exception(String.Format("Cannot read the line '{0}' in {1}", rawLine.Trim(), fileName));
                    parts[0] = line.Substring(equal + 1);
                    open.Peek().Keywords.Add(new KeyValuePair<string, List<string>>(line.Substring(0, equal).Trim(), parts.ConvertAll(p => p.Trim())));
                }
            }
            IntPtr top = PfsGetSection(_Handle(root), TargetName, 1);
            if (top == IntPtr.Zero)
                throw new Exception(String.Format("The file {0} has no [{1}] section.", fileName, TargetName));
            ReadData(top);
        }

        protected virtual void ReadData(IntPtr pfsHandle)
        {
        }

        protected virtual void WriteData(IntPtr pfsRoot)
        {
        }

        /// <summary>the index-th subsection (from 1) of that name, IntPtr.Zero where there is none</summary>
        protected IntPtr PfsGetSection(IntPtr parent, string name, int index)
        {
            PfsSection section = _Section(parent);
            if (section != null)
                foreach (PfsSection child in section.Sections)
                    if (child.Name == name && --index == 0)
                        return _Handle(child);
            return IntPtr.Zero;
        }

        /// <summary>parameter paramIndex of the keywordIndex-th line of that keyword (both from 1), or the default</summary>
        protected T PfsReadParam<T>(IntPtr section, string keyword, int keywordIndex, int paramIndex, T defaultValue)
        {
            string value = _Param(section, keyword, keywordIndex, paramIndex);
            if (value == null)
                return defaultValue;
            if (value.Length > 1 && (value[0] == '\'' || value[0] == '|') && value[value.Length - 1] == value[0])
                value = value.Substring(1, value.Length - 2);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>a file name parameter; a relative name resolves against the folder of the .pfs file</summary>
        protected string PfsReadFilename(IntPtr section, string keyword, int keywordIndex, int paramIndex, string defaultValue)
        {
            if (_Param(section, keyword, keywordIndex, paramIndex) == null)
                return defaultValue;
            return Path.GetFullPath(Path.Combine(_folder, PfsReadParam<string>(section, keyword, keywordIndex, paramIndex, defaultValue)));
        }

        private IntPtr _Handle(PfsSection section)
        {
            if (!_sections.Contains(section))
                _sections.Add(section);
            return new IntPtr(_sections.IndexOf(section) + 1);
        }

        private PfsSection _Section(IntPtr handle)
        {
            int index = handle.ToInt32() - 1;
            return index >= 0 && index < _sections.Count ? _sections[index] : null;
        }

        private string _Param(IntPtr section, string keyword, int keywordIndex, int paramIndex)
        {
            PfsSection pfsSection = _Section(section);
            if (pfsSection == null)
                return null;
            foreach (KeyValuePair<string, List<string>> line in pfsSection.Keywords)
                if (line.Key == keyword && --keywordIndex == 0)
                    return paramIndex >= 1 && paramIndex <= line.Value.Count ? line.Value[paramIndex - 1] : null;
            return null;
        }

        // splits a line at the commas outside quotes and bars, and drops a // comment
        private static List<string> _Split(string line)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '|')
                    quote = c;
                else if (c == '/' && i + 1 < line.Length && line[i + 1] == '/')
                    break;
                else if (c == ',')
                {
                    parts.Add(part.ToString());
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            parts.Add(part.ToString());
            return parts;
        }
    }
}
