/// <summary>
/// 包装lua接口
/// </summary>
public interface ILuaWrap
{
    void Register();
}
