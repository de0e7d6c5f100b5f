using System;
using System.Reactive.Disposables;

namespace PwdMgrSettings
{
    /// <summary>
    /// Base of the view models: the subscriptions they add to Disposable end with Dispose.
    /// </summary>
    public class ViewModelBase : IDisposable
    {
        protected CompositeDisposable Disposable { get; } = new CompositeDisposable();

        public void Dispose()
        {
            Disposable.Dispose();
        }
    }
}
