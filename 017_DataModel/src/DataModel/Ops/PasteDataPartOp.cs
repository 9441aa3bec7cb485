using static BrSerialize;

namespace DataModel
{
    /// <summary>
    /// One chunk of a copy sent as text; Final marks the last chunk of copy Id.
    /// </summary>
    public class PasteDataPartOp : VariableSizedOp
    {
        public int Id;
        public bool Final;
        public byte[] Data;

        public PasteDataPartOp()
        {
        }

        public PasteDataPartOp(int id, bool final, byte[] data)
        {
            Id = id;
            Final = final;
            Data = data;
        }

        protected override void SerializeOp(Writer writer)
        {
            writer.Write(Id);
            writer.Write(Final);
            writer.WriteCollection(Data);
        }

        protected override void DeserializeOp(Reader reader)
        {
            reader.Read(out Id);
            reader.Read(out Final);
            reader.ReadCollection(out Data);
        }
    }
}
