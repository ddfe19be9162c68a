  /*
   * An internal class with no members, so only the type itself carries information.
   */
  using UnityEngine;

  internal class BBQLeverMoveFinishedEvent
  {
  }
