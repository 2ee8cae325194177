// Stands in for FFImageLoading: ImageService.Instance.LoadUrl(url).Into(view) keeps the URL on the view, no pixels.
using Android.Content;
using FFImageLoading.Views;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public sealed class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadUrl(string imageUrl)
        {
            return new TaskParameter(imageUrl);
        }
    }
}

namespace FFImageLoading.Work
{
    public sealed class TaskParameter
    {
        internal TaskParameter(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Into(ImageViewAsync imageView)
        {
            // Only stores the URL on the view, whereas FFImageLoading downloads, decodes and
            // displays the image.
            imageView.ImageUrl = Path;
        }
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context) : base(context)
        {
        }
    }
}
