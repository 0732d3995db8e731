/*
 * Holds Android resource ID tables for this library: a static constructor asks the runtime's
 * resource ID manager to update ID values, and the nested Styleable class exposes one public
 * static int array per styleable name. The arrays have no initializer in this code, so each stays
 * null until that update or other code assigns it.
 */
using Android.Runtime;

namespace Belvivik.Vibration;

public class Resource
{
    /// <summary>
    /// C# runs a static constructor once, before the first instance of Resource is created or any
    /// static member declared on Resource itself is used; members of the nested Styleable type have
    /// their own type initialization.
    /// </summary>
    static Resource()
    {
        // Any exception thrown here surfaces as a TypeInitializationException, and Resource then
        // stays unusable for the rest of the process.
        ResourceIdManager.UpdateIdValues();
    }

    /// <summary>
    /// Groups the styleable arrays as static fields; nothing in this class computes or fills them.
    /// </summary>
    public class Styleable
    {
        /// <summary>
        /// Each field is a mutable public static array, so any code can replace or change it and
        /// every reader sees that change.
        /// </summary>
        public static int[] ActionBar;
        public static int[] ActionBarLayout;
        public static int[] ActionMenuItemView;
        public static int[] ActionMenuView;
        public static int[] ActionMode;
        public static int[] ActivityChooserView;
        public static int[] ActivityFilter;
        public static int[] ActivityNavigator;
        public static int[] ActivityRule;
        public static int[] AlertDialog;
        public static int[] AnimatedStateListDrawableCompat;
        public static int[] AnimatedStateListDrawableItem;
        public static int[] AnimatedStateListDrawableTransition;
        public static int[] AppBarLayout;
        public static int[] AppBarLayoutStates;
        /// <summary>
        /// Names with underscores or lowercase letters, such as this one and include, are member
        /// names as they stand; renaming one changes the public surface other code compiles
        /// against.
        /// </summary>
        public static int[] AppBarLayout_Layout;
        public static int[] AppCompatEmojiHelper;
        public static int[] AppCompatImageView;
        public static int[] AppCompatSeekBar;
        public static int[] AppCompatTextHelper;
        public static int[] AppCompatTextView;
        public static int[] AppCompatTheme;
        public static int[] Badge;
        public static int[] BaseProgressIndicator;
        public static int[] BottomAppBar;
        public static int[] BottomNavigationView;
        public static int[] BottomSheetBehavior_Layout;
        public static int[] ButtonBarLayout;
        public static int[] Capability;
        public static int[] CardView;
        public static int[] Carousel;
        public static int[] CheckedTextView;
        public static int[] Chip;
        public static int[] ChipGroup;
        public static int[] CircularProgressIndicator;
        public static int[] ClockFaceView;
        public static int[] ClockHandView;
        public static int[] CollapsingToolbarLayout;
        public static int[] CollapsingToolbarLayout_Layout;
        public static int[] ColorStateListItem;
        public static int[] CompoundButton;
        public static int[] Constraint;
        public static int[] ConstraintLayout_Layout;
        public static int[] ConstraintLayout_placeholder;
        public static int[] ConstraintLayout_ReactiveGuide;
        public static int[] ConstraintOverride;
        public static int[] ConstraintSet;
        public static int[] CoordinatorLayout;
        public static int[] CoordinatorLayout_Layout;
        public static int[] CustomAttribute;
        public static int[] DialogFragmentNavigator;
        public static int[] DrawerArrowToggle;
        public static int[] DrawerLayout;
        public static int[] ExtendedFloatingActionButton;
        public static int[] ExtendedFloatingActionButton_Behavior_Layout;
        public static int[] FloatingActionButton;
        public static int[] FloatingActionButton_Behavior_Layout;
        public static int[] FlowLayout;
        public static int[] FontFamily;
        public static int[] FontFamilyFont;
        public static int[] ForegroundLinearLayout;
        public static int[] Fragment;
        public static int[] FragmentContainerView;
        public static int[] FragmentNavigator;
        public static int[] GradientColor;
        public static int[] GradientColorItem;
        public static int[] ImageFilterView;
        public static int[] include;
        public static int[] Insets;
        public static int[] ItemsViewRendererTheme;
        public static int[] KeyAttribute;
        public static int[] KeyCycle;
        public static int[] KeyFrame;
        public static int[] KeyFramesAcceleration;
        public static int[] KeyFramesVelocity;
        public static int[] KeyPosition;
        public static int[] KeyTimeCycle;
        public static int[] KeyTrigger;
        /// <summary>
        /// Field order carries no meaning in C#; each array is reached only by its name.
        /// </summary>
        public static int[] Layout;
        public static int[] LinearLayoutCompat;
        public static int[] LinearLayoutCompat_Layout;
        public static int[] LinearProgressIndicator;
        public static int[] ListPopupWindow;
        public static int[] MaterialAlertDialog;
        public static int[] MaterialAlertDialogTheme;
        public static int[] MaterialAutoCompleteTextView;
        public static int[] MaterialButton;
        public static int[] MaterialButtonToggleGroup;
        public static int[] MaterialCalendar;
        public static int[] MaterialCalendarItem;
        public static int[] MaterialCardView;
        public static int[] MaterialCheckBox;
        public static int[] MaterialCheckBoxStates;
        public static int[] MaterialDivider;
        public static int[] MaterialRadioButton;
        public static int[] MaterialShape;
        public static int[] MaterialSwitch;
        public static int[] MaterialTextAppearance;
        public static int[] MaterialTextView;
        public static int[] MaterialTimePicker;
        public static int[] MaterialToolbar;
        public static int[] MenuGroup;
        public static int[] MenuItem;
        public static int[] MenuView;
        public static int[] MockView;
        public static int[] Motion;
        public static int[] MotionEffect;
        public static int[] MotionHelper;
        public static int[] MotionLabel;
        public static int[] MotionLayout;
        public static int[] MotionScene;
        public static int[] MotionTelltales;
        public static int[] NavAction;
        public static int[] NavArgument;
        public static int[] NavDeepLink;
        public static int[] NavGraphNavigator;
        public static int[] NavHost;
        public static int[] NavHostFragment;
        public static int[] NavigationBarActiveIndicator;
        public static int[] NavigationBarView;
        public static int[] NavigationRailView;
        public static int[] NavigationView;
        public static int[] Navigator;
        public static int[] NavInclude;
        public static int[] OnClick;
        public static int[] OnSwipe;
        public static int[] PopupWindow;
        public static int[] PopupWindowBackgroundState;
        public static int[] PropertySet;
        public static int[] RadialViewGroup;
        public static int[] RangeSlider;
        public static int[] RecycleListView;
        public static int[] RecyclerView;
        public static int[] ScrimInsetsFrameLayout;
        public static int[] ScrollingViewBehavior_Layout;
        public static int[] ScrollViewRendererTheme;
        public static int[] SearchView;
        public static int[] ShapeableImageView;
        public static int[] ShapeAppearance;
        public static int[] Slider;
        public static int[] Snackbar;
        public static int[] SnackbarLayout;
        public static int[] Spinner;
        public static int[] SplitPairFilter;
        public static int[] SplitPairRule;
        public static int[] SplitPlaceholderRule;
        public static int[] State;
        public static int[] StateListDrawable;
        public static int[] StateListDrawableItem;
        public static int[] StateSet;
        public static int[] SwipeRefreshLayout;
        public static int[] SwitchCompat;
        public static int[] SwitchMaterial;
        public static int[] TabItem;
        public static int[] TabLayout;
        public static int[] TextAppearance;
        public static int[] TextEffects;
        public static int[] TextInputEditText;
        public static int[] TextInputLayout;
        public static int[] ThemeEnforcement;
        public static int[] Toolbar;
        public static int[] Tooltip;
        public static int[] Transform;
        public static int[] Transition;
        public static int[] Variant;
        public static int[] View;
        public static int[] ViewBackgroundHelper;
        public static int[] ViewPager2;
        public static int[] ViewStubCompat;
        /// <summary>
        /// Adding a styleable here only declares a null field; it gets a value only if the ID
        /// update or other code assigns one.
        /// </summary>
        public static int[] ViewTransition;

        /// <summary>
        /// The private constructor stops other code from creating Styleable instances, so only the
        /// static fields are used.
        /// </summary>
        private Styleable()
        {
        }
    }
}
