using GTransLua;

namespace zalsatra
{
    /// <summary>
    /// The owning pointer's release: the Lua helper it holds is freed when it is disposed or reset.
    /// </summary>
    public partial class AutoPointer
    {
        private unsafe void Release()
        {
            GTransLuaHelper.Destroy(_p);
            _p = null;
        }

        /// <summary>
        /// Frees the held helper (unless it is the one given) and takes the given pointer.
        /// </summary>
        public unsafe void reset(long pointer)
        {
            GTransLuaHelper* newPointer = (GTransLuaHelper*)pointer;
            if (newPointer != _p)
            {
                GTransLuaHelper.Destroy(_p);
            }
            _p = newPointer;
        }
    }
}
