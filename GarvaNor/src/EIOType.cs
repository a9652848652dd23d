/*
 * Lists the link kinds Com and Net, with Unknow as the default value 0.
 */
namespace GarvaNor
{
    public enum EIOType
    {
        Unknow,
        Com,
        Net,
    }
}
