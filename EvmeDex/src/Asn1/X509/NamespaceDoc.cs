namespace EvmeDex.Asn1.X509
{
    /// <summary>
    /// Пространство имён EvmeDex.Asn1.X509. Класс нужен лишь для того, чтобы пространство имён
    /// существовало в сборке (его подключают файлы EvmeDex.Enroll); членов не имеет.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
