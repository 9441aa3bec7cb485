/*
 * Wraps an NGuid in separate id structs, so ids of different kinds are distinct types and cannot
 * be passed for one another. Each struct stores one readonly NGuid and builds it from an NGuid or
 * from a string handed to the NGuid constructor. The == and != operators compare the wrapped NGuid
 * with NGuid's own operators, and Equals(object) type-tests before deferring to the typed Equals.
 * Five of the seven structs also offer TryParse, which reports bad text by returning false rather
 * than throwing.
 */
using System;
using Unity.Entities;
using Bounce.Unmanaged;

public partial struct PlayerGuid : IEquatable<PlayerGuid>
{
    /// <summary>
    /// Fixed once constructed; default(PlayerGuid) wraps default(NGuid).
    /// </summary>
    public readonly NGuid Value;

    /// <summary>
    /// Chains to the NGuid overload, so how malformed or null text is handled rests with the NGuid
    /// string constructor.
    /// </summary>
    public PlayerGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public PlayerGuid(NGuid value)
    {
        Value = value;
    }

    /// <summary>
    /// Equality is decided only by the wrapped NGuid; the wrapper adds no other state.
    /// </summary>
    public static bool operator ==(PlayerGuid left, PlayerGuid right) { return left.Value == right.Value; }

    public static bool operator !=(PlayerGuid left, PlayerGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        // The type test runs before the cast, so null or any other type yields false instead of an
        // invalid cast.
        return obj is PlayerGuid && Equals((PlayerGuid) obj);
    }

    /// <summary>
    /// Never assigned here, so it holds default(PlayerGuid).
    /// </summary>
    public static PlayerGuid Empty;
}

public partial struct ClientGuid : IEquatable<ClientGuid>
{
    public readonly NGuid Value;

    /// <summary>
    /// Same chaining as PlayerGuid: parsing is left to the NGuid constructor.
    /// </summary>
    public ClientGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public ClientGuid(NGuid value)
    {
        Value = value;
    }

    public static bool operator ==(ClientGuid left, ClientGuid right) { return left.Value == right.Value; }

    public static bool operator !=(ClientGuid left, ClientGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        // A boxed PlayerGuid with the same NGuid is still unequal, because the type test fails.
        return obj is ClientGuid && Equals((ClientGuid)obj);
    }

    /// <summary>
    /// Never assigned here, so it equals default(ClientGuid).
    /// </summary>
    public static ClientGuid Empty;
}

public partial struct BoardGuid : IEquatable<BoardGuid>
{
    public readonly NGuid Value;

    public BoardGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public BoardGuid(NGuid value)
    {
        Value = value;
    }

    public static bool operator ==(BoardGuid left, BoardGuid right)     { return left.Value == right.Value; }

    public static bool operator !=(BoardGuid left, BoardGuid right)     { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        return obj is BoardGuid && Equals((BoardGuid)obj);
    }
    
    /// <summary>
    /// Unlike the string constructor, this goes through NGuid.TryParse, so unparsable text gives
    /// false with boardGuid set to default, and valid text gives true with the parsed id wrapped.
    /// </summary>
    public static bool TryParse(string idStr, out BoardGuid boardGuid)
    {
        if (NGuid.TryParse(idStr, out var boardId))
        {
            boardGuid = new BoardGuid(boardId);
            return true;
        }

        // An out parameter must be assigned on every path; the failure value equals Empty, since
        // both are the default.
        boardGuid = default;
        return false;
    }

    /// <summary>
    /// Never assigned here, so it is the same value TryParse hands out on failure.
    /// </summary>
    public static BoardGuid Empty;
}

public partial struct CampaignGuid : IEquatable<CampaignGuid>
{
    public readonly NGuid Value;

    public CampaignGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public CampaignGuid(NGuid value)
    {
        Value = value;
    }

    public static bool operator ==(CampaignGuid left, CampaignGuid right) { return left.Value == right.Value; }

    public static bool operator !=(CampaignGuid left, CampaignGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        return obj is CampaignGuid && Equals((CampaignGuid)obj);
    }
    
    /// <summary>
    /// Same pattern as BoardGuid.TryParse, returning a CampaignGuid.
    /// </summary>
    public static bool TryParse(string idStr, out CampaignGuid boardGuid)
    {
        if (NGuid.TryParse(idStr, out var boardId))
        {
            boardGuid = new CampaignGuid(boardId);
            return true;
        }

        boardGuid = default;
        return false;
    }

    public static CampaignGuid Empty;
}

public partial struct CreatureGuid : IEquatable<CreatureGuid>
{
    public readonly NGuid Value;

    public CreatureGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public CreatureGuid(NGuid value)
    {
        Value = value;
    }
    
    public static bool operator ==(CreatureGuid left, CreatureGuid right) { return left.Value == right.Value; }

    public static bool operator !=(CreatureGuid left, CreatureGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        return obj is CreatureGuid && Equals((CreatureGuid)obj);
    }
    
    public static CreatureGuid Empty;
    
    /// <summary>
    /// Same pattern as BoardGuid.TryParse; failure yields the same default value as Empty.
    /// </summary>
    public static bool TryParse(string idStr, out CreatureGuid boardGuid)
    {
        if (NGuid.TryParse(idStr, out var boardId))
        {
            boardGuid = new CreatureGuid(boardId);
            return true;
        }

        boardGuid = default;
        return false;
    }
}

public partial struct UniqueCreatureGuid : IEquatable<UniqueCreatureGuid>
{
    public readonly NGuid Value;

    public UniqueCreatureGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public UniqueCreatureGuid(NGuid value)
    {
        Value = value;
    }
    
    public static bool operator ==(UniqueCreatureGuid left, UniqueCreatureGuid right) { return left.Value == right.Value; }

    public static bool operator !=(UniqueCreatureGuid left, UniqueCreatureGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        return obj is UniqueCreatureGuid && Equals((UniqueCreatureGuid)obj);
    }
    
    public static UniqueCreatureGuid Empty;
    
    /// <summary>
    /// Same pattern as BoardGuid.TryParse, wrapping the parsed NGuid as a UniqueCreatureGuid.
    /// </summary>
    public static bool TryParse(string idStr, out UniqueCreatureGuid boardGuid)
    {
        if (NGuid.TryParse(idStr, out var boardId))
        {
            boardGuid = new UniqueCreatureGuid(boardId);
            return true;
        }

        boardGuid = default;
        return false;
    }
}

public partial struct GmRequestGuid : IEquatable<GmRequestGuid>
{
    public readonly NGuid Value;

    public GmRequestGuid(string guidStr) : this(new NGuid(guidStr))
    {
        
    }

    public GmRequestGuid(NGuid value)
    {
        Value = value;
    }
    
    public static bool operator ==(GmRequestGuid left, GmRequestGuid right) { return left.Value == right.Value; }

    public static bool operator !=(GmRequestGuid left, GmRequestGuid right) { return left.Value != right.Value; }

    public override bool Equals(object obj)
    {
        return obj is GmRequestGuid && Equals((GmRequestGuid)obj);
    }
    
    public static UniqueCreatureGuid Empty;
    
    /// <summary>
    /// Same pattern as BoardGuid.TryParse; on failure the out value is default(GmRequestGuid).
    /// </summary>
    public static bool TryParse(string idStr, out GmRequestGuid boardGuid)
    {
        if (NGuid.TryParse(idStr, out var boardId))
        {
            boardGuid = new GmRequestGuid(boardId);
            return true;
        }

        boardGuid = default;
        return false;
    }
}
