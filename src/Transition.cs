/*
 * Fades a full-screen sprite to opaque, switches to Main.nextScene, then fades the sprite back
 * out. Call starts state 1, a 0.3 s cubic ease-in. When that ends, Update loads the level, records
 * it as currentScene and sets isLoading. On the first later frame where no level is loading,
 * Update calls Remove, which starts the state 2 fade-out. Tweening supplies the easing curves.
 */
using UnityEngine;

public class Transition : MonoBehaviour {
  float timeElapsed;
  float stateLength;
  bool isLoading;
  bool loadComplete;
  bool isActive;
  tk2dSlicedSprite blackscreen;
  Main _main;
  int animationState;
  // Use this for initialization
  void Start() {
    DontDestroyOnLoad(this);
    isActive = false;
    blackscreen = GameObject.Find( "Blackscreen" ).GetComponent<tk2dSlicedSprite>();
    _main = GameObject.Find( "Main" ).GetComponent<Main>();
    stateLength = 0.3f;
  }

  void Update() {
    if ( Application.isLoadingLevel ) {
            return;
    }

    if ( isLoading && !Application.isLoadingLevel ) {
      Remove();
      return;
    }

    if ( !isActive ) {
      return;
    }

    timeElapsed += Time.deltaTime;
    // Clamping t keeps the eased alpha between its start and end values on the last frame, where
    // timeElapsed overshoots stateLength.
    float t = Mathf.Min( timeElapsed, stateLength );
    switch ( animationState ) {
      case 1:
        float alpha = (float)Tweening.CubicEaseIn( t, 0.0d, 1.0d, stateLength );

        if ( timeElapsed >= stateLength ) {
          alpha = 1f;
          isActive = false;
          Application.LoadLevel( _main.nextScene );
          _main.currentScene = _main.nextScene;
          isLoading = true;
        }
        blackscreen.color = new Color( 1f, 1f, 1f, alpha );
        break;
      case 2:
        float alphaRemove = (float)Tweening.CubicEaseIn( t, 1.0d, -1.0d, stateLength );

        if ( timeElapsed >= stateLength ) {
          alphaRemove = 0f;
          isActive = false;
        }
        blackscreen.color = new Color( 1f, 1f, 1f, alphaRemove );
        break;
    }
  }

  /// <summary>
  /// Needs Start to have run, because blackscreen is looked up there; the sprite is shown fully
  /// transparent so the fade starts from nothing.
  /// </summary>
  public void Call() {
    isActive = true;
    isLoading = false;
    animationState = 1;
    timeElapsed = 0;
    blackscreen.GetComponent<MeshRenderer>().enabled = true;
    blackscreen.color = new Color( 1f, 1f, 1f, 0f );
  }

  public void Remove() {
    isLoading = false;
    isActive = true;
    animationState = 2;
    timeElapsed = 0;
  }
}

public static class Tweening {
  // Cubic tween functions

  // Modeled after the cubic y = c*(t/d)^3 + b
  public static double CubicEaseIn( double t, double b, double c, double d ) {
    // t /= d normalises time first: t 0.15 and d 0.3 give 0.5, so the result is c*0.125 + b.
    return c * ( t /= d ) * t * t + b;
  }

  // Modeled after the cubic y = c*((t/d - 1)^3 + 1) + b
  public static double CubicEaseOut( double t, double b, double c, double d ) {
    return c * ( ( t = t / d - 1 ) * t * t + 1 ) + b;
  }

  // Modeled after the line y = ( c * t ) / d + b
  public static double Linear( double t, double b, double c, double d ) {
    return ( c * t ) / d + b;
  }
}
