/*
 * Names two blend modes as byte values: REPLACE is 0 and ALPHA_TRANSPARENCY is 1.
 */
namespace ZALRAZO.CAD.TDXML {
    namespace Implementation {

        public enum BLEND_TYPE : byte {
            REPLACE,
            ALPHA_TRANSPARENCY,
        }
    }
}
