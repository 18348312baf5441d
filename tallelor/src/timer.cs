using System;

namespace tallelor
{
  public class timer
  {
    private long timeout_value = 0;
    private long timeout_period = 0;
    
    // Конструктор.
    public timer(int timeout_ms)
    {
      Start(timeout_ms);
    }

    // Запуск таймера.
    public void Start()
    {
      try
      {
        // This uses wall-clock ticks of 100 ns, so a change of the system clock moves the
        // deadline.
        timeout_value = System.DateTime.Now.Ticks + timeout_period;
      }
      catch {}
    }
    
    // Запуск таймера с указанным периодом.
    public void Start(int timeout_ms)
    {
      try
      {
        // One millisecond is 10 000 ticks, counted in long, e.g. 500 ms gives 5 000 000 ticks.
        timeout_period = timeout_ms * TimeSpan.TicksPerMillisecond;
        Start();
      }
      catch {}
    }
    
    // Проверка работы таймера.
    public bool IsTimeout()
    {
      // A timer started with 0 ms is already expired on the first check.
      return System.DateTime.Now.Ticks >= timeout_value;
    }
  }
}
