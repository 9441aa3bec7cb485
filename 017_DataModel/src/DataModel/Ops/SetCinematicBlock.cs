using static BrSerialize;

namespace DataModel
{
    /// <summary>
    /// Add is true when the block is new to the board, false when an existing block changes state.
    /// </summary>
    public class SetCinematicBlock : VariableSizedOp
    {
        public CinematicBlock Block;
        public bool Add;

        public SetCinematicBlock()
        {
        }

        public SetCinematicBlock(CinematicBlock block, bool add)
        {
            Block = block;
            Add = add;
        }

        protected override void SerializeOp(Writer writer)
        {
            writer.Write(Add);
            Block.Serialize(writer);
        }

        protected override void DeserializeOp(Reader reader)
        {
            reader.Read(out Add);
            CinematicBlock.DeserializeAndAdvance(reader, out Block);
        }
    }
}
