/*
 * Declares contracts for an integer percentage indicator and for text lookup by code.
 */
namespace Valnelix.Util
{
    public interface IPWPercentageIndicator
    {
        int GetPercentage();
        void SetPercentage(int pct);
    }

    public interface ITranslate
    {
        string _T(string code);
        string _F(string code, params object[] arg);
    }
}
