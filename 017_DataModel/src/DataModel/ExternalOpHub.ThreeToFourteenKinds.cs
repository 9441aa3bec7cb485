
/*
 * Routes operations of several distinct types to one board. Each generic class pairs every type
 * parameter with its own OpHandlerBase. Each Send overload forwards its op to the board's
 * LocalOps.PushExternalOp, together with the board, the board's LocalClient and the handler that
 * matches the op's type. The twelve classes differ only in arity, from three type parameters up to
 * fourteen, so a caller picks the class by how many op kinds it needs. The board and handlers are
 * fixed in the constructor, while the board's LocalOps and LocalClient are read anew on every Send
 * rather than cached.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace DataModel
{
    /// <summary>
    /// Three-kind hub. The compiler picks the overload, and with it the handler, from the
    /// argument's static type. For example, with ExternalOpHub&lt;object, string, int&gt;,
    /// Send("x") binds to Send(B), because string is a better conversion than object.
    /// Send((object)"x") binds to Send(A), and the runtime type plays no part in the choice.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C>
    {
        /// <summary>
        /// Handler for ops of type A, passed only by Send(A). The field is readonly, so this
        /// pairing of type and handler lasts for the hub's whole lifetime.
        /// </summary>
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;

        /// <summary>
        /// Target of every Send. Besides being passed through as the first argument, it supplies
        /// the LocalOps that receives the push and the LocalClient passed as the second argument.
        /// </summary>
        private readonly Board _board;

        /// <summary>
        /// Stores the board and handlers exactly as given, with no checks. A null board is accepted
        /// here, but the first Send would throw NullReferenceException when it reads
        /// _board.LocalOps. The handler order follows the type parameter order, and the compiler
        /// enforces that each handler's type argument matches.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
        }

        /// <summary>
        /// Each overload reads _board.LocalOps and _board.LocalClient at call time, so the next
        /// Send sees any change the board makes to either between calls. Any exception from
        /// PushExternalOp propagates straight to the caller.
        /// </summary>
        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        /// <summary>
        /// Send(C) differs from its siblings only in the handler it passes. The board, its LocalOps
        /// and its LocalClient are the same for every overload.
        /// </summary>
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
    }

    /// <summary>
    /// Four-kind hub. If two type arguments are the same type, as in ExternalOpHub&lt;int, int,
    /// string, bool&gt;, the class still constructs. However, a call like Send(5) is then ambiguous
    /// between Send(A) and Send(B) and does not compile, so only distinct types keep every overload
    /// reachable.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        /// <summary>
        /// _handlerD is the only field this class adds over the three-kind form, and every other
        /// member follows the same pattern.
        /// </summary>
        private readonly OpHandlerBase<D> _handlerD;

        private readonly Board _board;

        /// <summary>
        /// Argument position fixes which handler serves which type: opHandlerD is stored in
        /// _handlerD and is used only by Send(D).
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
        }

        /// <summary>
        /// An op is routed by its static type. A value typed as something assignable to A binds
        /// here unless another type parameter is a closer match for it.
        /// </summary>
        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        /// <summary>
        /// Example: with ExternalOpHub&lt;int, long, string, bool&gt;, Send(true) picks this
        /// overload and passes _handlerD along with the bool.
        /// </summary>
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
    }

    /// <summary>
    /// Five-kind hub. Type arguments of a generic class are not inferred from constructor
    /// arguments, so callers write out all five, in the same order as the handlers they pass.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        /// <summary>
        /// Handler for E. It is readonly, so it cannot be swapped after construction, and routing E
        /// ops to a different handler needs a new hub.
        /// </summary>
        private readonly OpHandlerBase<E> _handlerE;

        private readonly Board _board;

        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        /// <summary>
        /// As with any by-value parameter, a value-type op is copied into the call. A
        /// reference-type op, null included, is passed on as the same reference without being
        /// inspected.
        /// </summary>
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
    }

    /// <summary>
    /// Six-kind hub. Apart from the added F handler and overload, its construction and routing
    /// match the smaller forms, and each instance stays bound to one board.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;

        /// <summary>
        /// Only the field is readonly, not the board it points to, so changes made to that board
        /// elsewhere are visible to later Sends.
        /// </summary>
        private readonly Board _board;

        /// <summary>
        /// Takes seven arguments: the board, then one handler per type parameter, A through F, in
        /// declaration order.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        /// <summary>
        /// Each Send is a single expression with no locking. Calls from several threads therefore
        /// reach PushExternalOp with no coordination from this class.
        /// </summary>
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
    }

    /// <summary>
    /// Seven-kind hub, sealed like every arity here, so its routing cannot be overridden. An
    /// argument whose static type matches none of A to G and converts to none of them fails to
    /// compile instead of being routed anywhere.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        /// <summary>
        /// Handler for G, passed only by Send(G).
        /// </summary>
        private readonly OpHandlerBase<G> _handlerG;

        private readonly Board _board;

        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        /// <summary>
        /// Send(G) closes the set for this arity. Each of the seven overloads passes exactly one
        /// stored handler, and no handler is shared between overloads.
        /// </summary>
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
    }

    /// <summary>
    /// Eight-kind hub. When one type argument derives from another, say A is object and H is
    /// string, a string argument binds to Send(H) and reaches _handlerH. The same string typed as
    /// object binds to Send(A) and reaches _handlerA.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G, H>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        /// <summary>
        /// Handler for H, used only by Send(H).
        /// </summary>
        private readonly OpHandlerBase<H> _handlerH;

        private readonly Board _board;

        /// <summary>
        /// Takes nine arguments: the board, then handlers for A through H.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        /// <summary>
        /// Like every overload, Send(H) returns void, so nothing that PushExternalOp yields, if it
        /// yields anything, is passed back to the caller.
        /// </summary>
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
    }

    /// <summary>
    /// Nine-kind hub. Suppose A is IComparable and B is IDisposable. Passing an object whose class
    /// implements both is then ambiguous and will not compile until it is cast to one of the two
    /// interfaces.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        /// <summary>
        /// Handler for I, paired with Send(I).
        /// </summary>
        private readonly OpHandlerBase<I> _handlerI;

        private readonly Board _board;

        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI
        )
        {
            // The board reference alone decides where every op goes. Two hubs built on the same
            // board both read LocalOps and LocalClient from that board.
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        /// <summary>
        /// Send(I) forwards its op with _handlerI, following the same argument order as the other
        /// eight overloads.
        /// </summary>
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
    }

    /// <summary>
    /// Ten-kind hub. Send never writes to the hub, so one instance can serve any number of calls
    /// over its lifetime.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I, J>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        private readonly OpHandlerBase<I> _handlerI;
        /// <summary>
        /// Handler for J, used only by Send(J).
        /// </summary>
        private readonly OpHandlerBase<J> _handlerJ;

        private readonly Board _board;

        /// <summary>
        /// Takes eleven arguments: the board first, then handlers A through J.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI,
            OpHandlerBase<J> opHandlerJ
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
            _handlerJ = opHandlerJ;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
        /// <summary>
        /// With ExternalOpHub&lt;..., J = string&gt;, a string argument lands here unless another
        /// parameter is also string, in which case the call is ambiguous.
        /// </summary>
        public void Send(J op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerJ, op);
    }

    /// <summary>
    /// Eleven-kind hub. It has the same routing rules as the smaller forms: overloads are chosen by
    /// static type, and each is tied to one stored handler.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I, J, K>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        private readonly OpHandlerBase<I> _handlerI;
        private readonly OpHandlerBase<J> _handlerJ;
        /// <summary>
        /// Handler for K, used only by Send(K).
        /// </summary>
        private readonly OpHandlerBase<K> _handlerK;

        private readonly Board _board;

        /// <summary>
        /// Takes twelve arguments: the board, then handlers for A through K in declaration order.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI,
            OpHandlerBase<J> opHandlerJ,
            OpHandlerBase<K> opHandlerK
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
            _handlerJ = opHandlerJ;
            _handlerK = opHandlerK;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
        public void Send(J op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerJ, op);
        /// <summary>
        /// Send(K) reads the board's LocalOps and LocalClient at the moment of the call, like every
        /// other overload.
        /// </summary>
        public void Send(K op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerK, op);
    }

    /// <summary>
    /// Twelve-kind hub. Its members repeat the pattern with one more handler field and one more
    /// Send overload.
    /// </summary>
    public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I, J, K, L>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        private readonly OpHandlerBase<I> _handlerI;
        private readonly OpHandlerBase<J> _handlerJ;
        private readonly OpHandlerBase<K> _handlerK;
        /// <summary>
        /// Handler for L, passed only by Send(L).
        /// </summary>
        private readonly OpHandlerBase<L> _handlerL;

        private readonly Board _board;

        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI,
            OpHandlerBase<J> opHandlerJ,
            OpHandlerBase<K> opHandlerK,
            OpHandlerBase<L> opHandlerL
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
            _handlerJ = opHandlerJ;
            _handlerK = opHandlerK;
            _handlerL = opHandlerL;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
        public void Send(J op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerJ, op);
        public void Send(K op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerK, op);
        /// <summary>
        /// Send(L) passes _handlerL. Sending an op whose static type is L is the only way that
        /// handler is ever used.
        /// </summary>
        public void Send(L op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerL, op);
    }

        /// <summary>
        /// Thirteen-kind hub. The Send that runs is the one whose parameter type best matches the
        /// argument's static type.
        /// </summary>
        public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I, J, K, L, M>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        private readonly OpHandlerBase<I> _handlerI;
        private readonly OpHandlerBase<J> _handlerJ;
        private readonly OpHandlerBase<K> _handlerK;
        private readonly OpHandlerBase<L> _handlerL;
        /// <summary>
        /// Handler for M, used only by Send(M).
        /// </summary>
        private readonly OpHandlerBase<M> _handlerM;

        private readonly Board _board;

        /// <summary>
        /// Takes fourteen arguments: the board, then handlers for A through M. None of them is
        /// checked before being stored.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI,
            OpHandlerBase<J> opHandlerJ,
            OpHandlerBase<K> opHandlerK,
            OpHandlerBase<L> opHandlerL,
            OpHandlerBase<M> opHandlerM
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
            _handlerJ = opHandlerJ;
            _handlerK = opHandlerK;
            _handlerL = opHandlerL;
            _handlerM = opHandlerM;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
        public void Send(J op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerJ, op);
        public void Send(K op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerK, op);
        public void Send(L op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerL, op);
        /// <summary>
        /// Send(M) forwards its op with _handlerM, the board and the board's current LocalClient.
        /// </summary>
        public void Send(M op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerM, op);
    }

        /// <summary>
        /// Fourteen-kind hub, the widest here. It holds fourteen handler fields plus the board and
        /// exposes one Send overload per type parameter.
        /// </summary>
        public sealed class ExternalOpHub<A, B, C, D, E, F, G, H, I, J, K, L, M, N>
    {
        private readonly OpHandlerBase<A> _handlerA;
        private readonly OpHandlerBase<B> _handlerB;
        private readonly OpHandlerBase<C> _handlerC;
        private readonly OpHandlerBase<D> _handlerD;
        private readonly OpHandlerBase<E> _handlerE;
        private readonly OpHandlerBase<F> _handlerF;
        private readonly OpHandlerBase<G> _handlerG;
        private readonly OpHandlerBase<H> _handlerH;
        private readonly OpHandlerBase<I> _handlerI;
        private readonly OpHandlerBase<J> _handlerJ;
        private readonly OpHandlerBase<K> _handlerK;
        private readonly OpHandlerBase<L> _handlerL;
        private readonly OpHandlerBase<M> _handlerM;
        /// <summary>
        /// Handler for N, passed only by Send(N).
        /// </summary>
        private readonly OpHandlerBase<N> _handlerN;

        private readonly Board _board;

        /// <summary>
        /// Takes fifteen arguments: the board, then one handler per type parameter from A to N.
        /// </summary>
        public ExternalOpHub(
            Board board,
            OpHandlerBase<A> opHandlerA,
            OpHandlerBase<B> opHandlerB,
            OpHandlerBase<C> opHandlerC,
            OpHandlerBase<D> opHandlerD,
            OpHandlerBase<E> opHandlerE,
            OpHandlerBase<F> opHandlerF,
            OpHandlerBase<G> opHandlerG,
            OpHandlerBase<H> opHandlerH,
            OpHandlerBase<I> opHandlerI,
            OpHandlerBase<J> opHandlerJ,
            OpHandlerBase<K> opHandlerK,
            OpHandlerBase<L> opHandlerL,
            OpHandlerBase<M> opHandlerM,
            OpHandlerBase<N> opHandlerN
        )
        {
            _board = board;
            _handlerA = opHandlerA;
            _handlerB = opHandlerB;
            _handlerC = opHandlerC;
            _handlerD = opHandlerD;
            _handlerE = opHandlerE;
            _handlerF = opHandlerF;
            _handlerG = opHandlerG;
            _handlerH = opHandlerH;
            _handlerI = opHandlerI;
            _handlerJ = opHandlerJ;
            _handlerK = opHandlerK;
            _handlerL = opHandlerL;
            _handlerM = opHandlerM;
            _handlerN = opHandlerN;
        }

        public void Send(A op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, op);
        public void Send(B op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerB, op);
        public void Send(C op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerC, op);
        public void Send(D op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerD, op);
        public void Send(E op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerE, op);
        public void Send(F op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerF, op);
        public void Send(G op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerG, op);
        public void Send(H op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerH, op);
        public void Send(I op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerI, op);
        public void Send(J op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerJ, op);
        public void Send(K op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerK, op);
        public void Send(L op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerL, op);
        public void Send(M op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerM, op);
        /// <summary>
        /// Last overload: an N op goes to PushExternalOp with _handlerN. The call adds nothing
        /// beyond what every other Send does.
        /// </summary>
        public void Send(N op) => _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerN, op);
    }
}
