namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A named parameter of a procedure or web method; SqlType and Direction are passed on as given.
    /// </summary>
    public class Param
    {
        public Param(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public Param(string name, string sqlType, object value, string direction)
        {
            Name = name;
            SqlType = sqlType;
            Value = value;
            Direction = direction;
        }

        public string Name { get; set; }
        public string SqlType { get; set; }
        public object Value { get; set; }
        public string Direction { get; set; }
    }

    public class StringResult
    {
        public string Value { get; set; }
    }

    public class BoolResult
    {
        public bool Value { get; set; }
    }

    public class IdObj
    {
        public int Id { get; set; }
    }

    public class NewIdObj
    {
        public int NewId { get; set; }
    }

    /// <summary>
    /// The HTTP method of an API call.
    /// </summary>
    public enum RequestMethod
    {
        GET,
        POST,
        DELETE
    }
}
