using System;
using System.Collections.Generic;
using Bravatec.Core.Interfaces.Api.Campus;
using Bravatec.Core.Models.Api.Campus.List;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Action = Bravatec.Core.Models.Api.Campus.List.Action;

namespace Bravatec.Core.Interfaces.Api.Campus
{
    /// <summary>
    /// A child of a campus channel: a widget, or a result of a search. Its JSON names its kind in "type".
    /// </summary>
    public interface IChannelObject
    {
    }
}

namespace Bravatec.Core.Models.Api.Campus
{
    /// <summary>
    /// A channel of the campus home (or a group of search results): its name, its category and its children.
    /// </summary>
    public class Channel
    {
        #region Public Properties

        public string Name { get; set; }
        public string Category { get; set; }
        [JsonProperty(ItemConverterType = typeof(ChannelObjectConverter))]
        public List<IChannelObject> Children { get; set; } = new List<IChannelObject>();

        #endregion Public Properties
    }

    /// <summary>
    /// Where a widget reads its data: an id its content refers to, and the route in its properties.
    /// </summary>
    public class DataSource
    {
        #region Public Properties

        public string Id { get; set; }
        public List<Property> Properties { get; set; } = new List<Property>();

        #endregion Public Properties
    }

    /// <summary>
    /// A page of the Discover feed and the tags of its items.
    /// </summary>
    public class Feed
    {
        #region Public Properties

        public List<Item> Items { get; set; } = new List<Item>();
        public List<string> Tags { get; set; } = new List<string>();

        #endregion Public Properties
    }

    /// <summary>
    /// The answer of an item's action.
    /// </summary>
    public class Response
    {
        #region Public Properties

        public List<Item> Items { get; set; } = new List<Item>();

        #endregion Public Properties
    }

    /// <summary>
    /// A looked-up value, such as a single sign-on token.
    /// </summary>
    public class LookupResult
    {
        #region Public Properties

        public string Description { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// A progress of the user: a percentage with its name, and the progress of its parts.
    /// </summary>
    public class Status
    {
        #region Public Properties

        public decimal Percentage { get; set; }
        public string Ref { get; set; }
        public List<Status> Items { get; set; } = new List<Status>();

        #endregion Public Properties
    }

    /// <summary>
    /// The campus account of the user.
    /// </summary>
    public class Account
    {
    }

    /// <summary>
    /// Reads a channel's child as the kind its "type" names.
    /// </summary>
    public class ChannelObjectConverter : JsonConverter
    {
        private static readonly Dictionary<string, Type> Kinds = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            ["Tile"] = typeof(Widget.Tile),
            ["Discover"] = typeof(Widget.Discover),
            ["Legacy"] = typeof(Widget.Legacy),
            ["List"] = typeof(Widget.List),
            ["UserProgress"] = typeof(Widget.UserProgress),
            ["Result"] = typeof(Search.Result)
        };

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IChannelObject);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JToken.ReadFrom(reader) as JObject;
            if (json == null)
            {
                return null;
            }
            var kind = (string)json.GetValue("type", StringComparison.OrdinalIgnoreCase);
            return json.ToObject(kind != null && Kinds.ContainsKey(kind) ? Kinds[kind] : typeof(Search.Result), serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

namespace Bravatec.Core.Models.Api.Campus.List
{
    public enum Alignment
    {
        Start,
        Center,
        End
    }

    /// <summary>
    /// What a tap does: its kind (Ref, e.g. navigate, relativeurl, absoluteurl, container) and its target (Value).
    /// </summary>
    public class Action
    {
        #region Public Properties

        public string Ref { get; set; }
        public object Value { get; set; }
        public List<Property> Properties { get; set; } = new List<Property>();

        #endregion Public Properties
    }

    /// <summary>
    /// A piece of text or data shown by a widget or item.
    /// </summary>
    public class Content
    {
        #region Public Properties

        public string Name { get; set; }
        public string Ref { get; set; }
        public object Value { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// A named value.
    /// </summary>
    public class Property
    {
        #region Public Properties

        public string Ref { get; set; }
        public object Value { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// An item of a feed: a folder or a file, with its pictures, texts, properties (tag, pinned, filename) and actions.
    /// </summary>
    public class Item
    {
        #region Public Properties

        public long? Id { get; set; }
        public List<Property> Media { get; set; } = new List<Property>();
        public List<Content> Content { get; set; } = new List<Content>();
        public List<Property> Properties { get; set; } = new List<Property>();
        public List<Action> Action { get; set; } = new List<Action>();

        #endregion Public Properties
    }
}

namespace Bravatec.Core.Models.Api.Campus.Request
{
    /// <summary>
    /// A filter of a widget's list.
    /// </summary>
    public class Variable
    {
        #region Public Properties

        public string Name { get; set; }
        public string Ref { get; set; }
        public object Value { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// The request for a page of a widget's list.
    /// </summary>
    public class WidgetList
    {
        #region Public Properties

        public short Page { get; set; }
        public short PageSize { get; set; }
        public List<Variable> Variables { get; set; } = new List<Variable>();

        #endregion Public Properties
    }
}

namespace Bravatec.Core.Models.Api.Campus.Search
{
    /// <summary>
    /// A search result, or a recent or popular term.
    /// </summary>
    public class Result : IChannelObject
    {
        #region Public Properties

        public string Name { get; set; }
        public string Icon { get; set; }
        public string Category { get; set; }
        public List<Action> Action { get; set; } = new List<Action>();

        #endregion Public Properties
    }
}

namespace Bravatec.Core.Models.Api.Campus.Widget
{
    public class TileStyle
    {
        public Alignment? Horizontal { get; set; }
    }

    /// <summary>
    /// A tile: a picture with its text, maybe progress bars, and what a tap does.
    /// </summary>
    public class Tile : IChannelObject
    {
        #region Public Properties

        public int Colspan { get; set; } = 1;
        public double Rowspan { get; set; } = 1;
        public TileStyle Style { get; set; }
        public List<Property> Media { get; set; } = new List<Property>();
        public List<Content> Content { get; set; } = new List<Content>();
        public List<DataSource> DataSource { get; set; } = new List<DataSource>();
        public List<Action> Action { get; set; } = new List<Action>();

        #endregion Public Properties
    }

    /// <summary>
    /// The Discover feed, read from its data source.
    /// </summary>
    public class Discover : IChannelObject
    {
        public List<DataSource> DataSource { get; set; } = new List<DataSource>();
    }

    /// <summary>
    /// A view of the older app (stats, news, bookshelf or default courses) shown as a channel.
    /// </summary>
    public class Legacy : IChannelObject
    {
        public string Page { get; set; }
    }

    /// <summary>
    /// A widget of the slider: its text and progress bars.
    /// </summary>
    public class UserProgress : IChannelObject
    {
        #region Public Properties

        public List<Content> Content { get; set; } = new List<Content>();
        public List<DataSource> DataSource { get; set; } = new List<DataSource>();

        #endregion Public Properties
    }

    /// <summary>
    /// A widget of the slider: its text and progress bars.
    /// </summary>
    public class List : UserProgress
    {
    }
}

namespace Bravatec.Core.Models.Sql
{
    // Imported by the campus channel; it takes no type from it.
    internal class NamespacePlaceholder
    {
    }
}
