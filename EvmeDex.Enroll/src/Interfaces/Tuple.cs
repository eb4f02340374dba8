using System;

namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Абстрактный кортеж, содержащий пару значений.
  /// </summary>
  /// <typeparam name="T1">Тип значения.</typeparam>
  /// <typeparam name="T2">Тип значения.</typeparam>
  [Serializable]
  public struct Tuple<T1, T2> {
    /// <summary>
    /// Возвращает или задает первый составляющий элемент.
    /// </summary>
    public T1 First { get; set; }

    /// <summary>
    /// Возвращает или задает второй составляющий элемент.
    /// </summary>
    public T2 Second { get; set; }

    /// <summary>
    /// Создает кортеж, содержащий заданную пару значений.
    /// </summary>
    /// <param name="first">Тип значения.</param>
    /// <param name="second">Тип значения.</param>
    public Tuple(T1 first, T2 second) {
      // A struct constructor must assign every field before its auto-properties can be set.
      // Assigning a default instance first satisfies this.
      this = new Tuple<T1, T2>();
      First = first;
      Second = second;
    }

    /// <summary>
    /// Отображает информацию об объекте в удобочитаемом виде.
    /// </summary>
    /// <returns>Строка, описывающая объект.</returns>
    public override string ToString() {
      // Null members print as empty, for example "[user, ]".
      return string.Format("[{0}, {1}]", First, Second);
    }
  }

}
