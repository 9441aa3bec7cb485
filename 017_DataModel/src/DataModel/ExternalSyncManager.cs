/*
 * Keeps a fixed, ordered set of external sync data providers for a Board and routes incoming
 * external ops to their handlers by a one-byte message id. The static factory creates an instance
 * and runs a caller-supplied callback in which providers register, each with an optional array of
 * op handlers. When the callback returns, the set is locked, the providers are sorted by full type
 * name and their handlers are numbered in that order. Board sync serialization and deserialization
 * then walk the providers in that sorted order, and DeliverExternalOp reads a length and an id
 * from a Reader and sends the op to the matching handler. Registration must happen inside the
 * callback, and serialization only after locking.
 */
using System;
using System.Collections.Generic;
using Bounce;
using static BrSerialize;

namespace DataModel
{
    public class ExternalSyncManager
    {
        /// <summary>
        /// Tracks the registration window. Open is the field's default value, InProgress covers the
        /// run of the pre-lock callback, and Locked is set once the callback returns. Registration
        /// is refused only in Locked, so it works both in Open and while the callback runs.
        /// </summary>
        private enum LockState
        {
            Open,
            InProgress,
            Locked
        }

        /// <summary>
        /// Board passed to each ExternalOpHub that the typed registration overloads return; nothing
        /// else in this class reads it.
        /// </summary>
        private readonly Board _board;
        /// <summary>
        /// Starts as Open because the constructor never assigns it. Only
        /// LockExternalSyncDataProviderSet moves it forward, and nothing moves it back.
        /// </summary>
        private          LockState _syncDataProviderSetLockState;
        /// <summary>
        /// One entry per registered provider: the full name of the compile-time type argument, the
        /// provider itself, and its handler array, which is null for the handler-less overload.
        /// Registration appends entries in call order, and locking re-sorts them by name so
        /// iteration order does not depend on registration order.
        /// </summary>
        private readonly List<(string, IExternalSyncDataProvider, OpHandlerBase[])> _syncDataProviders   = new List<(string, IExternalSyncDataProvider, OpHandlerBase[])>();
        /// <summary>
        /// Dispatch table indexed by message id. Slot 0 holds null and slots 1 onward hold handlers
        /// in sorted-provider order. It stays empty until the set is locked, so before then
        /// DeliverExternalOp drops every op.
        /// </summary>
        private readonly List<OpHandlerBase>                                        _msgHandlers         = new List<OpHandlerBase>();

        /// <summary>
        /// Private, so instances come only from RegisterProvidersAndCreateLocked, which locks each
        /// one before returning it.
        /// </summary>
        private ExternalSyncManager(Board board)
        {
            _board               = board;
        }

        /// <summary>
        /// Builds a manager and locks it in one step. All providers must be registered inside the
        /// callback, because the returned instance is already Locked and any later registration
        /// throws. A null callback gives a locked manager with no providers and a table holding
        /// only the slot-0 null.
        /// </summary>
        public static ExternalSyncManager RegisterProvidersAndCreateLocked(Board board, Action<ExternalSyncManager> preLockExternalSyncManager)
        {
            ExternalSyncManager self = new ExternalSyncManager(board);
            self.LockExternalSyncDataProviderSet(preLockExternalSyncManager);
            return self;
        }

        /// <summary>
        /// Shared body of every public registration overload. The key is typeof(T).FullName, taken
        /// from the static type argument and not from the runtime type of provider. Registering one
        /// object under two declared types therefore gives two keys, while two objects registered
        /// under the same T collide. Handlers are stored here but get no id until the lock step.
        /// </summary>
        private void RegisterAsSyncDataProviderImpl<T>(T provider, OpHandlerBase[] opHandlers) where T : IExternalSyncDataProvider
        {
            // Passes in both Open and InProgress, which is what lets the pre-lock callback
            // register providers.
            if (_syncDataProviderSetLockState == LockState.Locked)
                throw new Exception(
                    "It is not legal to register sync providers after the set has been locked." +
                    "The set is locked automatically on the first sync if not done manually before");

            Type type = typeof(T);
            // Generic T is rejected through BDebug.AssertHard before its name is used as the key.
            BDebug.AssertHard(!type.IsGenericType, "SyncDataProviders must not be generic");
            string name = type.FullName;

            // A linear scan by name; a repeat of an already registered name throws, and the list
            // is left unchanged.
            int size = _syncDataProviders.Count;
            for (int i = 0; i < size; i++)
            {
                if (_syncDataProviders[i].Item1 != name) continue;
                throw new Exception(name + " has already been registered as a external sync data provider");
            }

            // The position set here is temporary; the sort in LockExternalSyncDataProviderSet
            // decides the final order.
            _syncDataProviders.Add( (name, provider, opHandlers) );
        }

        /// <summary>
        /// Closes registration and assigns message ids. The steps are: mark InProgress, run the
        /// callback, mark Locked, sort the providers, put the null at slot 0, then number every
        /// handler. A call when already Locked returns at once. A call made while the callback is
        /// still running throws instead of locking twice.
        /// </summary>
        private void LockExternalSyncDataProviderSet(Action<ExternalSyncManager> preLockExternalSyncManager)
        {
            switch (_syncDataProviderSetLockState)
            {
                // Locking again does nothing. Within this class the only caller is the factory,
                // which calls it once on a fresh instance.
                case LockState.Locked:
                    return;
                case LockState.InProgress:
                    throw new Exception("Re-entrant call to LockExternalSyncDataProviderSet");
            }

            // Setting InProgress before the callback lets registrations inside it pass the Locked
            // check, while a nested lock attempt hits the InProgress case above.
            _syncDataProviderSetLockState = LockState.InProgress;

            // CRITICAL - must be exactly wired in same order on all clients
            preLockExternalSyncManager?.Invoke(this);
            
            // Set before the sort and the numbering, so any registration attempted from here on
            // throws even though the dispatch table is still being built.
            _syncDataProviderSetLockState = LockState.Locked;

            // CRITICAL: Sort the list using ordinal sort
            // in case the wiring order was not identical between clients
            _syncDataProviders.Sort((x, y) => string.CompareOrdinal(x.Item1, y.Item1));

            // zero is a sentinel value, so insert a do-nothing register handler
            _msgHandlers.Add(null);

            // Ids come from walking providers in sorted order and each provider's handlers in
            // array order. Example: if Z.Prov is registered with two handlers and then A.Prov with
            // one, the sort puts A.Prov first. A's handler gets id 1 and Z's get ids 2 and 3,
            // whatever order the callback used.
            int size = _syncDataProviders.Count;
            for (int j = 0; j < size; j++)
            {
                OpHandlerBase[] handlers = _syncDataProviders[j].Item3;
                // A provider registered without handlers has a null array and takes no ids.
                int len = handlers == null ? 0 : handlers.Length;
                
                // Handlers of one provider get consecutive ids, because nothing else is added to
                // the table during this inner loop.
                for( int i = 0; i < len; i++)
                {
                    // Runs before each add, when the table holds the slot-0 null plus every
                    // handler numbered so far. It throws once that count reaches 255, which keeps
                    // every id within a byte for the conversion below.
                    if (_msgHandlers.Count == 255)
                    {
                        throw new Exception("Run out of external sync message ids. Max number allowed 253");
                    }
                    OpHandlerBase msg = handlers[i];
                    // The id equals the handler's index in _msgHandlers, so DeliverExternalOp can
                    // find the handler directly from the byte it reads. Init runs only here, after
                    // the callback, so a hub returned during registration holds handlers that have
                    // no id until locking finishes.
                    msg.Init(Convert.ToByte(_msgHandlers.Count));
                    _msgHandlers.Add(msg);
                }
            }
        }

        /// <summary>
        /// Guards both board sync paths, so they run only after the provider list is sorted and can
        /// no longer change.
        /// </summary>
        private void AssertIsLocked()
        {
            if (_syncDataProviderSetLockState != LockState.Locked)
               throw new Exception("Bug: ExternalSyncManager not locked at time of serialize");
        }

        /// <summary>
        /// Throws with the given message once the set is in the Locked state.
        /// </summary>
        public void AssertIsNotLocked(string message = "Bug: ExternalSyncManager was already locked")
        {
           // InProgress counts as not locked, so this passes while the pre-lock callback is
           // running.
           if (_syncDataProviderSetLockState == LockState.Locked)
               throw new Exception(message);
        }

        /// <summary>
        /// Reads a ushort length and then a one-byte message id, and returns that length on every
        /// path. The id indexes _msgHandlers directly. An id past the end of the table, or id 0
        /// with its null slot, is skipped without calling any handler. In that case the reader is
        /// left just after the id byte with any payload unread. Only a matched handler reads
        /// further.
        /// </summary>
        public int DeliverExternalOp(MessageInfo info, ClientGuid hostId, Reader reader)
        {
            reader.Read(out ushort size);
            reader.Read(out byte msgId);
            
            // Catches ids this manager never numbered, and every id before locking, since the
            // table is empty until then.
            if (msgId >= _msgHandlers.Count)
                return(size);

            OpHandlerBase handler = _msgHandlers[msgId];
            // Slot 0 is the only null entry this class puts in the table, so this skip is how id 0
            // is ignored.
            if (handler == null)
                return(size);

            // The handler gets the reader positioned just after the id byte, along with the
            // message info and host id.
            handler.Deliver(info, hostId, reader);
            return(size);
        }

        /// <summary>
        /// Each provider writes its board-sync data in turn, in sorted name order.
        /// OnSyncDeserializeExternal reads in the same order, so the writer's and the reader's
        /// provider lists must match entry for entry.
        /// </summary>
        public void OnSyncSerializeExternal(Writer writer)
        {
            AssertIsLocked();

            int size = _syncDataProviders.Count;
            // Providers with no handlers still take part here; handler registration plays no part
            // in board sync.
            for (int i = 0; i < size; i++)
                _syncDataProviders[i].Item2.OnBoardSyncSerialize(writer);
        }

        /// <summary>
        /// Mirror of OnSyncSerializeExternal. Each provider reads its own section from the shared
        /// reader in sorted name order. A provider that reads more or less than it wrote leaves
        /// every later provider reading from the wrong position.
        /// </summary>
        public void OnSyncDeserializeExternal( Board board, Reader reader)
        {
            AssertIsLocked();

            int size = _syncDataProviders.Count;
            for (int i = 0; i < size; i++)
                _syncDataProviders[i].Item2.OnBoardSyncDeserialize( board, reader);
        }

        /// <summary>
        /// Registers a provider that handles no ops. Its null handler array takes no message ids,
        /// and no hub is returned.
        /// </summary>
        public void RegisterAsSyncDataProvider<T>(T provider) where T : IExternalSyncDataProvider
        {
            RegisterAsSyncDataProviderImpl<T>(provider,null);
        }

        /// <summary>
        /// Typed overloads take one handler per op type, and T must implement IExternalOpReceiver
        /// for each of those types. Handlers enter the array in parameter order, which fixes their
        /// relative ids within this provider. The returned hub wraps the board and the same handler
        /// instances. Registration runs before the hub is built, so a duplicate or late
        /// registration throws and no hub is created.
        /// </summary>
        public ExternalOpHub<A> RegisterAsSyncDataProvider<T,A>(T provider, OpHandlerBase<A> opHandlerA) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A>(_board,opHandlerA);
        }
        /// <summary>
        /// Two handlers. At lock time opHandlerA takes the lower id and opHandlerB the next one,
        /// since one provider's handlers are numbered consecutively in array order.
        /// </summary>
        public ExternalOpHub<A,B> RegisterAsSyncDataProvider<T,A,B>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B>(_board,opHandlerA,opHandlerB);
        }

        /// <summary>
        /// Three handlers, which take three consecutive ids in parameter order once the set is
        /// locked.
        /// </summary>
        public ExternalOpHub<A,B,C> RegisterAsSyncDataProvider<T,A,B,C>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C>(_board,opHandlerA,opHandlerB,opHandlerC);
        }

        /// <summary>
        /// Four handlers. The returned hub is generic over the same four op types, in the same
        /// order as the parameters.
        /// </summary>
        public ExternalOpHub<A,B,C,D> RegisterAsSyncDataProvider<T,A,B,C,D>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD);
        }

        /// <summary>
        /// Five handlers. Each one counts toward the table limit checked in
        /// LockExternalSyncDataProviderSet.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E> RegisterAsSyncDataProvider<T,A,B,C,D,E>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE);
        }

        /// <summary>
        /// Six handlers, numbered consecutively in parameter order once the callback has returned.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F> RegisterAsSyncDataProvider<T,A,B,C,D,E,F>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF);
        }

        /// <summary>
        /// Seven handlers. T must be an IExternalOpReceiver for each of the seven op types.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG);
        }

        /// <summary>
        /// Eight handlers. The hub receives the same instances, whose ids stay unset until the lock
        /// step.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH);
        }

        /// <summary>
        /// Nine handlers, registered under T's full name like every other overload.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI);
        }

        /// <summary>
        /// Ten handlers. A duplicate T name throws before the hub is constructed.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ);
        }

        /// <summary>
        /// Eleven handlers, which take eleven consecutive ids within this provider.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK);
        }

        /// <summary>
        /// Twelve handlers, numbered after all handlers of providers whose names sort earlier.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL);
        }

        /// <summary>
        /// Thirteen handlers. The array and the hub both follow parameter order A through M.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM);
        }

        /// <summary>
        /// Fourteen handlers. Passing this overload after locking throws, as with every
        /// registration.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M,N>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM, OpHandlerBase<N> opHandlerN) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>, IExternalOpReceiver<N>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN);
        }

        /// <summary>
        /// Fifteen handlers, which are numbered only when LockExternalSyncDataProviderSet runs.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM, OpHandlerBase<N> opHandlerN, OpHandlerBase<O> opHandlerO) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>, IExternalOpReceiver<N>, IExternalOpReceiver<O>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO);
        }

        /// <summary>
        /// Sixteen handlers. Each still counts toward the shared limit on the table size.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM, OpHandlerBase<N> opHandlerN, OpHandlerBase<O> opHandlerO, OpHandlerBase<P> opHandlerP) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>, IExternalOpReceiver<N>, IExternalOpReceiver<O>, IExternalOpReceiver<P>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP);
        }

        /// <summary>
        /// Seventeen handlers, following the same register-then-build-hub order as the smaller
        /// overloads.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM, OpHandlerBase<N> opHandlerN, OpHandlerBase<O> opHandlerO, OpHandlerBase<P> opHandlerP, OpHandlerBase<Q> opHandlerQ) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>, IExternalOpReceiver<N>, IExternalOpReceiver<O>, IExternalOpReceiver<P>, IExternalOpReceiver<Q>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP,opHandlerQ};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP,opHandlerQ);
        }

        /// <summary>
        /// Eighteen handlers, the most any overload here accepts. They take eighteen consecutive
        /// ids at lock time.
        /// </summary>
        public ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R> RegisterAsSyncDataProvider<T,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R>(T provider, OpHandlerBase<A> opHandlerA, OpHandlerBase<B> opHandlerB, OpHandlerBase<C> opHandlerC, OpHandlerBase<D> opHandlerD, OpHandlerBase<E> opHandlerE, OpHandlerBase<F> opHandlerF, OpHandlerBase<G> opHandlerG, OpHandlerBase<H> opHandlerH, OpHandlerBase<I> opHandlerI, OpHandlerBase<J> opHandlerJ, OpHandlerBase<K> opHandlerK, OpHandlerBase<L> opHandlerL, OpHandlerBase<M> opHandlerM, OpHandlerBase<N> opHandlerN, OpHandlerBase<O> opHandlerO, OpHandlerBase<P> opHandlerP, OpHandlerBase<Q> opHandlerQ, OpHandlerBase<R> opHandlerR) where T : IExternalSyncDataProvider, IExternalOpReceiver<A>,IExternalOpReceiver<B>,IExternalOpReceiver<C>,IExternalOpReceiver<D>,IExternalOpReceiver<E>, IExternalOpReceiver<F>, IExternalOpReceiver<G>, IExternalOpReceiver<H>, IExternalOpReceiver<I>, IExternalOpReceiver<J>, IExternalOpReceiver<K>, IExternalOpReceiver<L>, IExternalOpReceiver<M>, IExternalOpReceiver<N>, IExternalOpReceiver<O>, IExternalOpReceiver<P>, IExternalOpReceiver<Q>, IExternalOpReceiver<R>
        {
            OpHandlerBase[] opHandlers = new OpHandlerBase[]{opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP,opHandlerQ,opHandlerR};
            RegisterAsSyncDataProviderImpl<T>(provider,opHandlers);
            return new ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R>(_board,opHandlerA,opHandlerB,opHandlerC,opHandlerD,opHandlerE,opHandlerF,opHandlerG,opHandlerH,opHandlerI,opHandlerJ,opHandlerK,opHandlerL,opHandlerM,opHandlerN,opHandlerO,opHandlerP,opHandlerQ,opHandlerR);
        }
    }
}
