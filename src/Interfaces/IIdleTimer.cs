/*
 * Declares one method that receives an idle flag as a bool.
 */
namespace QuaveVan.Interfaces
{
    public interface IIdleTimer
    {
        void IdleController(bool _idle);
    }
}
