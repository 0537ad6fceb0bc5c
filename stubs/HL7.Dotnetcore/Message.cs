// Stand-in for the HL7.Dotnetcore package (not served here): a small HL7 v2 parser. Segments
// are split on CR or LF, fields on the field separator from MSH, components on the component
// separator; fields and components are numbered from 1 as HL7 counts them. Values are returned
// as written, escape sequences included.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HL7.Dotnetcore
{
    public class Message
    {
        private readonly string text;
        private List<Segment> segments = new List<Segment>();

        public Message(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Throws when the text does not start with an MSH segment.
        /// </summary>
        public bool ParseMessage()
        {
            var lines = (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Trim().Length > 0).ToList();
            if (lines.Count == 0 || !lines[0].StartsWith("MSH") || lines[0].Length < 8)
            {
                throw new FormatException("HL7 message must start with an MSH segment");
            }
            char fieldSeparator = lines[0][3];
            char componentSeparator = lines[0][4];
            segments = lines.Select(l => new Segment(l, fieldSeparator, componentSeparator)).ToList();
            return true;
        }

        public List<Segment> Segments(string name)
        {
            return segments.Where(s => s.Name == name).ToList();
        }
    }

    public class Segment
    {
        private readonly string text;
        private readonly string[] fields;
        private readonly char componentSeparator;

        internal Segment(string text, char fieldSeparator, char componentSeparator)
        {
            this.text = text;
            this.componentSeparator = componentSeparator;
            var parts = text.Split(fieldSeparator);
            Name = parts[0];
            // MSH-1 is the field separator itself, so MSH fields sit one place further along.
            fields = Name == "MSH"
                ? new[] { Name, fieldSeparator.ToString() }.Concat(parts.Skip(1)).ToArray()
                : parts;
        }

        public string Name { get; }

        /// <summary>
        /// Null when the segment has fewer fields.
        /// </summary>
        public Field Fields(int position)
        {
            return position >= 1 && position < fields.Length ? new Field(fields[position], componentSeparator) : null;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class Field
    {
        private readonly string[] components;

        internal Field(string value, char componentSeparator)
        {
            Value = value;
            components = value.Split(componentSeparator);
        }

        public string Value { get; }

        /// <summary>
        /// Null when the field has fewer components.
        /// </summary>
        public Component Components(int position)
        {
            return position >= 1 && position <= components.Length ? new Component(components[position - 1]) : null;
        }
    }

    public class Component
    {
        internal Component(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
