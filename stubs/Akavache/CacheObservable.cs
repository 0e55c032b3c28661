// Stand-in for the IObservable results of Akavache calls (in Akavache they are awaited through
// System.Reactive). This one is already completed when returned, and has its own GetAwaiter so
// `await` works with or without `using System.Reactive.Linq;`.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Akavache
{
    public sealed class CacheObservable<T> : IObservable<T>
    {
        private readonly T value;
        private readonly Exception error;

        internal CacheObservable(T value, Exception error)
        {
            this.value = value;
            this.error = error;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (error != null)
            {
                observer.OnError(error);
            }
            else
            {
                observer.OnNext(value);
                observer.OnCompleted();
            }
            return Disposable.Instance;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        /// <summary>Always completed; GetResult returns the value or rethrows the error.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly CacheObservable<T> owner;

            internal Awaiter(CacheObservable<T> owner) { this.owner = owner; }

            public bool IsCompleted => true;

            // Lets `await cache.GetObject<T>(key).GetAwaiter()` compile as it does with Rx.
            public Awaiter GetAwaiter() => this;

            public T GetResult()
            {
                if (owner.error != null)
                {
                    ExceptionDispatchInfo.Capture(owner.error).Throw();
                }
                return owner.value;
            }

            public void OnCompleted(Action continuation) => continuation();

            public void UnsafeOnCompleted(Action continuation) => continuation();
        }

        private sealed class Disposable : IDisposable
        {
            public static readonly Disposable Instance = new Disposable();
            public void Dispose() { }
        }
    }
}
