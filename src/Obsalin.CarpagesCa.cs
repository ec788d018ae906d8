/*
 * Plain data holders with string properties for a post request, a listed item with name, URL and
 * location, and a phone text value; they contain no logic.
 */
using System;
using Obsalin;

namespace Obsalin
{
    public class RequestPost
    {
        public string Url { get; set; }

        public string Id { get; set; }

        public string Text { get; set; }

        public string Type { get; set; }
    }

    public class DataList
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string Location { get; set; }
    }

    public class JsonPhone
    {
        public string Text { get; set; }
    }
}
