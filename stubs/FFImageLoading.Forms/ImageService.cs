// Stand-in for the FFImageLoading image service: the app only receives it (RequestPreviewViewModel), never calls it.
namespace FFImageLoading
{
    public interface IImageService
    {
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();
    }
}
