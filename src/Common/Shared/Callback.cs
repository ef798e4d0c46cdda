// The project's callback delegates: no argument, or one to three arguments, returning nothing.
public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

// LangManager's language added/changed notification (LanguageText.UpdateLanguageText).
public delegate void LanguageChangedDelegate();

// The VR controllers' button events (AbstractVRController), subscribed with += and -=.
public delegate void VrControllerDelegate();
