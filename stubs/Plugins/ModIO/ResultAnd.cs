// Stand-in for ModIO.ResultAnd<T> (mod.io plug-in): a result and the value a successful call gives.
namespace ModIO
{
    public class ResultAnd<T>
    {
        public Result result;
        public T value;

        internal ResultAnd(Result result, T value)
        {
            this.result = result;
            this.value = value;
        }
    }
}
