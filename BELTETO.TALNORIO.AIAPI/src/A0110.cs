/*
 * Holds contexts keyed by text id, a query text with an optional row count, and results pairing a
 * text id with an optional similarity; MergeInput carries another instance's inputs over.
 */
namespace BELTETO.TALNORIO.AIAPI {
  public class A0110 {
    public ContextR[] contexts { get; set; }

    public TextR text { get; set; }

    public ResultR[] results { get; set; }

    public void MergeInput(A0110 input)
    {
        // Assigns references, so this object shares the input's contexts array and TextR object;
        // results is left as it was.
        contexts = input.contexts;
        text = input.text;
    }

    public class ContextR {
      public string text_id { get; set; }

      public string text { get; set; }
    }

    public class TextR {
      public string query_text { get; set; }

      public int? top_row_num { get; set; }
    }

    public class ResultR {
      public string text_id { get; set; }

      public double? similarity { get; set; }
    }
  }
}
