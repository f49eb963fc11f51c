/*
 * Stand-in for EPiServer CMS (the host program that loads this add-on), not the real product: the
 * content types, the published-state check, child loading and filtering that the add-on calls,
 * working on the in-memory ContentStore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace EPiServer
{
    public class Url
    {
        public Url(string url)
        {
            Uri = new Uri(url, UriKind.RelativeOrAbsolute);
        }

        public Uri Uri { get; }
    }
}

namespace EPiServer.Core
{
    public class ContentReference
    {
        public ContentReference(int id)
        {
            ID = id;
        }

        public int ID { get; }

        /// <summary>Set by ContentStore from the content file.</summary>
        public static ContentReference RootPage { get; set; }

        /// <summary>
        /// Equality here compares only ID, where EPiServer's ContentReference also compares the
        /// version (WorkID) and the provider name. Both operators and Equals follow this, and two
        /// nulls are equal.
        /// </summary>
        public static bool operator ==(ContentReference a, ContentReference b) => a?.ID == b?.ID;

        public static bool operator !=(ContentReference a, ContentReference b) => !(a == b);

        public override bool Equals(object obj) => obj is ContentReference other && other.ID == ID;

        public override int GetHashCode() => ID;
    }

    public interface IContent
    {
        string Name { get; }

        ContentReference ContentLink { get; }

        PropertyDataCollection Property { get; }
    }

    public interface IContentMedia : IContent
    {
    }

    public abstract class ContentBase : IContent
    {
        public string Name { get; set; }

        public ContentReference ContentLink { get; set; }

        public ContentReference ParentLink { get; set; }

        public bool Published { get; set; }

        public PropertyDataCollection Property { get; } = new PropertyDataCollection();
    }

    public class PageData : ContentBase
    {
    }

    public class ContentFolder : ContentBase
    {
    }

    public class MediaData : ContentBase, IContentMedia
    {
        public string MimeType { get; set; }

        public Blob BinaryData { get; set; }
    }

    /// <summary>A media item's binary, kept as a file.</summary>
    public class Blob
    {
        private readonly string _path;

        public Blob(string path)
        {
            _path = path;
        }

        public Stream OpenRead() => File.OpenRead(_path);
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(string message) : base(message)
        {
        }
    }

    public enum PagePublishedStatus
    {
        Published
    }

    public interface IPublishedStateAssessor
    {
        bool IsPublished(IContent content, PagePublishedStatus status);
    }

    public enum PropertyDataType
    {
        Boolean,
        Number,
        FloatNumber,
        String,
        Url
    }

    public class PropertyData
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public Type PropertyValueType { get; set; }

        public PropertyDataType Type { get; set; }

        /// <summary>True for a property the site defines, false for a system field.</summary>
        public bool IsPropertyData { get; set; }
    }

    public class PropertyDataCollection : List<PropertyData>
    {
    }
}

namespace EPiServer.Core.Internal
{
    public class ContentLoader
    {
        private readonly ContentStore _store;

        public ContentLoader(ContentStore store)
        {
            _store = store;
        }

        /// <summary>The culture is taken and not used: items carry no language branches.</summary>
        public IEnumerable<T> GetChildren<T>(ContentReference contentLink, CultureInfo language) where T : IContent
        {
            return _store.GetChildren(contentLink).OfType<T>();
        }
    }
}

namespace EPiServer.Filters
{
    public class FilterPublished
    {
        private readonly IPublishedStateAssessor _publishedStateAssessor = ServiceLocator.Current.GetInstance<IPublishedStateAssessor>();

        public void Filter(List<IContent> contents)
        {
            contents.RemoveAll(content => !_publishedStateAssessor.IsPublished(content, PagePublishedStatus.Published));
        }
    }
}
