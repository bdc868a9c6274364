/*
 * Lets a controller hand itself to the view it serves.
 */
namespace WindowsFormsApplication1
{
    public interface IFormView
    {
        void SetController(IMainInterface controller);
    }
}
