/*
 * Receives the Id returned by the comment-saving procedure, defaulting to 0.
 */
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    public class CreateCommentResult
    {
        public long Id { get; set; } = 0;
    }
}
