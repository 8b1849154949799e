using Belrabex.Utilities.BlackBoard;

namespace Belrabex.Utilities.Policy
{
    /// <summary>
    /// What every policy setting offers whatever its value type.
    /// </summary>
    public interface IPolicy
    {
        IPolicyAdmin BaseAdminView { get; }

        bool Writable { get; }

        void Commit();
    }

    /// <summary>
    /// What the central policy sets on a setting whatever its value type.
    /// </summary>
    public interface IPolicyAdmin
    {
        void SetWritable(bool val);

        void SetPolicyDisabledResourceKey(string val);
    }

    /// <summary>
    /// A typed setting as its callers read, write and watch it.
    /// </summary>
    public interface IPolicySetting<T> : IPolicy
    {
        IPolicySettingAdmin<T> AdminView { get; }

        StringKey Key { get; }

        T GetValue();

        void SetValue(T value);

        T GetDefaultValue();

        string GetToolTipTextKey();

        void Subscribe(PolicyChangedEventHandler<T> handler);

        void Unsubscribe(PolicyChangedEventHandler<T> handler);

        /// <summary>
        /// Reads a policy document's value as T.
        /// </summary>
        T Convert(object o);
    }

    /// <summary>
    /// A typed setting as the central policy administers it.
    /// </summary>
    public interface IPolicySettingAdmin<T>
    {
        void DependsOn(BBKey key);

        void SetPolicyValue(T val);

        void SetPolicyNotDefinedValue(T val);
    }

    public delegate void PolicyChangedEventHandler<T>(object sender, PolicyChangedEventArgs<T> e);

    public enum PolicyMatchOperator
    {
        Equal,
        NotEqual,
        Contains
    }

    public enum PolicyMatchType
    {
    }
}
