/*
 * Forwards idle-control requests to the platform IIdleTimer, resolved from DependencyService when
 * the manager is constructed.
 */
using System;
using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class IdleTimerManager: IIdleTimer,IDisposable
    {
        IIdleTimer idleManager = DependencyService.Get<IIdleTimer>();

        public void IdleController(bool _idle)
        {
            idleManager.IdleController(_idle);
        }


        public void Dispose()
        {

        }


    }
}
