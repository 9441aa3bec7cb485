/*
 * Four sealed hub classes, one for each arity from fifteen to eighteen type parameters, route
 * typed operations to the handler registered for each type. Each constructor takes a Board plus
 * one OpHandlerBase per type parameter and keeps them in readonly fields. Each Send overload picks
 * its handler from the static type of its argument. It forwards the op and handler, with the board
 * and the board's local client, to the board's LocalOps.PushExternalOp. The only call order needed
 * is construction before sending.
 */
#nullable enable

namespace DataModel
{
	/// <summary>
	/// Fifteen-parameter form. Each type parameter A through O names one operation type, and Send
	/// has one overload per parameter, so a value of type F reaches only _handlerF. The type
	/// arguments should differ. If C and D are the same type, a Send call with that type matches
	/// two overloads equally well and the compiler rejects it as ambiguous.
	/// </summary>
	public sealed class ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O>
	{
		/// <summary>
		/// Each handler field is paired with its type parameter by type, so _handlerA can only hold
		/// an OpHandlerBase&lt;A&gt;. The fields are set once in the constructor and never
		/// replaced.
		/// </summary>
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
		private readonly OpHandlerBase<N> _handlerN;
		private readonly OpHandlerBase<O> _handlerO;

		/// <summary>
		/// The board is read again on every Send for its LocalOps and LocalClient. A Send therefore
		/// uses whatever those members return at the time of the call, not at construction.
		/// </summary>
		private readonly Board _board;

		/// <summary>
		/// Argument order must follow the type parameter order, and the compiler enforces it
		/// because the parameter for A only accepts an OpHandlerBase&lt;A&gt;. No argument is
		/// checked here. Under the nullable context the parameters are annotated non-null, which
		/// gives compile-time warnings but no runtime check.
		/// </summary>
		public ExternalOpHub( Board board,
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
		                      OpHandlerBase<N> opHandlerN,
		                      OpHandlerBase<O> opHandlerO )
		{
			// Plain field assignments; their order has no effect because none of them reads
			// another field.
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
			_handlerO = opHandlerO;
		}
		
		/// <summary>
		/// The op, its handler, the board and the board's local client go to PushExternalOp
		/// unchanged. This method adds no logic and returns nothing, so any outcome comes from
		/// PushExternalOp, and any exception it throws reaches the caller.
		/// </summary>
		public void Send( A op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerA, op );
		public void Send( B op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerB, op );
		public void Send( C op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerC, op );
		public void Send( D op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerD, op );
		public void Send( E op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerE, op );
		public void Send( F op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerF, op );
		public void Send( G op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerG, op );
		public void Send( H op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerH, op );
		public void Send( I op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerI, op );
		public void Send( J op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerJ, op );
		public void Send( K op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerK, op );
		public void Send( L op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerL, op );
		public void Send( M op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerM, op );
		public void Send( N op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerN, op );
		/// <summary>
		/// Overload choice happens at compile time from the argument's static type. For example,
		/// with A as int and B as long, Send(5) binds to the A overload because int is an exact
		/// match, while a long variable binds to B.
		/// </summary>
		public void Send( O op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerO, op );
	}

	/// <summary>
	/// Sixteen-parameter form, matching the fifteen-parameter hub except for the extra parameter P,
	/// which has its own handler field, constructor argument and Send overload. Because the classes
	/// are separate, C# selects the arity from the number of type arguments written where the hub
	/// is used.
	/// </summary>
	public sealed class ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P>
	{
		/// <summary>
		/// One readonly handler per type parameter, A through P; the constructor is the only place
		/// they are assigned.
		/// </summary>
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
		private readonly OpHandlerBase<N> _handlerN;
		private readonly OpHandlerBase<O> _handlerO;
		private readonly OpHandlerBase<P> _handlerP;

		/// <summary>
		/// Used by every Send overload, which passes it along and also reads its LocalOps and
		/// LocalClient in the same call expression.
		/// </summary>
		private readonly Board _board;

		/// <summary>
		/// Seventeen arguments: the board first, then the handlers for A through P in declaration
		/// order.
		/// </summary>
		public ExternalOpHub( Board board,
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
		                      OpHandlerBase<N> opHandlerN,
		                      OpHandlerBase<O> opHandlerO,
		                      OpHandlerBase<P> opHandlerP )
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
			_handlerO = opHandlerO;
			_handlerP = opHandlerP;
		}
		
		/// <summary>
		/// Worked path: hub.Send(x) with x of static type A becomes
		/// _board.LocalOps.PushExternalOp(_board, _board.LocalClient, _handlerA, x). The other
		/// fifteen overloads differ only in which handler field is passed.
		/// </summary>
		public void Send( A op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerA, op );
		public void Send( B op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerB, op );
		public void Send( C op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerC, op );
		public void Send( D op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerD, op );
		public void Send( E op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerE, op );
		public void Send( F op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerF, op );
		public void Send( G op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerG, op );
		public void Send( H op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerH, op );
		public void Send( I op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerI, op );
		public void Send( J op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerJ, op );
		public void Send( K op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerK, op );
		public void Send( L op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerL, op );
		public void Send( M op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerM, op );
		public void Send( N op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerN, op );
		public void Send( O op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerO, op );
		/// <summary>
		/// Ops of type P are routed to _handlerP, the handler this arity adds.
		/// </summary>
		public void Send( P op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerP, op );
	}

	/// <summary>
	/// Seventeen-parameter form, A through Q. Construction and routing follow the same pattern as
	/// the smaller hubs, with Q added.
	/// </summary>
	public sealed class ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q>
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
		private readonly OpHandlerBase<N> _handlerN;
		private readonly OpHandlerBase<O> _handlerO;
		private readonly OpHandlerBase<P> _handlerP;
		private readonly OpHandlerBase<Q> _handlerQ;

		/// <summary>
		/// Only the reference is held; the hub does not create, replace or dispose the board.
		/// </summary>
		private readonly Board _board;

		/// <summary>
		/// Eighteen arguments in all: the board, then one handler for each of A through Q in
		/// declaration order.
		/// </summary>
		public ExternalOpHub( Board board,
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
		                      OpHandlerBase<N> opHandlerN,
		                      OpHandlerBase<O> opHandlerO,
		                      OpHandlerBase<P> opHandlerP,
		                      OpHandlerBase<Q> opHandlerQ )
		{
			// The assignments are independent, so reordering them changes nothing.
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
			_handlerO = opHandlerO;
			_handlerP = opHandlerP;
			_handlerQ = opHandlerQ;
		}
		
		/// <summary>
		/// Sends an op of type A on behalf of the board's local client. The board itself is passed
		/// as the first argument as well as being the source of LocalOps and LocalClient.
		/// </summary>
		public void Send( A op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerA, op );
		public void Send( B op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerB, op );
		public void Send( C op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerC, op );
		public void Send( D op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerD, op );
		public void Send( E op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerE, op );
		public void Send( F op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerF, op );
		public void Send( G op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerG, op );
		public void Send( H op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerH, op );
		public void Send( I op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerI, op );
		public void Send( J op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerJ, op );
		public void Send( K op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerK, op );
		public void Send( L op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerL, op );
		public void Send( M op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerM, op );
		public void Send( N op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerN, op );
		public void Send( O op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerO, op );
		public void Send( P op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerP, op );
		/// <summary>
		/// When Q is a reference or nullable type, a null op is forwarded as is, since the hub does
		/// no checking of its own.
		/// </summary>
		public void Send( Q op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerQ, op );
	}

	/// <summary>
	/// Eighteen-parameter form, the largest here, with type parameters A through R and one handler
	/// field and one Send overload for each.
	/// </summary>
	public sealed class ExternalOpHub<A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R>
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
		private readonly OpHandlerBase<N> _handlerN;
		private readonly OpHandlerBase<O> _handlerO;
		private readonly OpHandlerBase<P> _handlerP;
		private readonly OpHandlerBase<Q> _handlerQ;
		private readonly OpHandlerBase<R> _handlerR;

		/// <summary>
		/// Board whose LocalOps receives every op sent through this hub, passed along with its
		/// LocalClient.
		/// </summary>
		private readonly Board _board;

		/// <summary>
		/// Nineteen arguments: the board followed by the handlers for A through R.
		/// </summary>
		public ExternalOpHub( Board board,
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
		                      OpHandlerBase<N> opHandlerN,
		                      OpHandlerBase<O> opHandlerO,
		                      OpHandlerBase<P> opHandlerP,
		                      OpHandlerBase<Q> opHandlerQ,
		                      OpHandlerBase<R> opHandlerR )
		{
			// Each field is assigned once here and, being readonly, cannot change afterwards, so a
			// hub keeps the same handlers for its whole life.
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
			_handlerO = opHandlerO;
			_handlerP = opHandlerP;
			_handlerQ = opHandlerQ;
			_handlerR = opHandlerR;
		}
		
		/// <summary>
		/// Each overload is an expression-bodied one-liner. Adding an operation kind means adding a
		/// type parameter, a field, a constructor argument, an assignment and a matching Send
		/// overload together.
		/// </summary>
		public void Send( A op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerA, op );
		public void Send( B op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerB, op );
		public void Send( C op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerC, op );
		public void Send( D op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerD, op );
		public void Send( E op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerE, op );
		public void Send( F op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerF, op );
		public void Send( G op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerG, op );
		public void Send( H op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerH, op );
		public void Send( I op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerI, op );
		public void Send( J op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerJ, op );
		public void Send( K op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerK, op );
		public void Send( L op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerL, op );
		public void Send( M op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerM, op );
		public void Send( N op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerN, op );
		public void Send( O op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerO, op );
		public void Send( P op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerP, op );
		public void Send( Q op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerQ, op );
		/// <summary>
		/// As with every overload, an argument that converts implicitly to more than one of A
		/// through R with no better match is a compile-time ambiguity, not a choice made at run
		/// time.
		/// </summary>
		public void Send( R op ) => _board.LocalOps.PushExternalOp( _board, _board.LocalClient, _handlerR, op );
	}
}
