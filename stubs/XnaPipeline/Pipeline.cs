// Stand-in for XNA 3.1's content pipeline (Windows-only, served by no registry); the host (the content build) is not part of it.
namespace Microsoft.Xna.Framework.Content.Pipeline
{
    public class ContentItem
    {
        public string Name { get; set; }
    }

    public sealed class ExternalReference<T> : ContentItem
    {
        public ExternalReference(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; set; }
    }

    /// <summary>Supplied by the host, as in XNA.</summary>
    public abstract class ContentProcessorContext
    {
        public abstract TOutput Convert<TInput, TOutput>(TInput input, string processorName);
    }

    public abstract class ContentProcessor<TInput, TOutput>
    {
        public abstract TOutput Process(TInput input, ContentProcessorContext context);
    }
}
