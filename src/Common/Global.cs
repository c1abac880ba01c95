/*
 * Collects program-wide constants and one shared settings object. The constants are compile-time
 * values: command-line switch strings, global hotkey IDs with the WM_HOTKEY message number,
 * capture overlay sizes and the shape-closing pixel range. The object is normally reached through
 * the lazily built Instance. When it is created it captures the entry executable's file version,
 * the current UI culture name, the executing assembly's folder and an older config path under
 * roaming AppData, and it carries a newest-first list of release notes.
 * VideoToolEnumToImageConverter reads Instance.Culture to pick language-specific images, so
 * changing that field changes later image lookups.
 */
using ezCapture.DataContext;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ezCapture.Common
{
    /// <summary>
    /// Const members belong to the type and need no instance. AppVer, AppVerInfo, Culture,
    /// LocalPath and OldConfigFilePath are computed when an instance is constructed, so they exist
    /// only on an object such as Instance.
    /// </summary>
    public class Global
    {
        #region 전역상수

        /// <summary>
        /// Each const is copied into every assembly that references it at compile time, so a
        /// changed value reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string ProgramName = "ezCapture";
        /// <summary>
        /// The leading slash is part of the string itself, so an exact-text match against this
        /// switch must include it.
        /// </summary>
        public const string ProgramRestartArgs = "/restart";

        /// <summary>
        /// The dash form here and the slash form below differ only in their first character, so an
        /// ordinal comparison against one never matches the other.
        /// </summary>
        public const string OldProgramAutoStartArgs = "-startup";   //최초 이후 사용하는 인수 (2025.08.11)
        public const string ProgramAutoStartArgs = "/startup";         //최초 이후 사용하는 인수 (2025.04.10)

        /// <summary>
        /// The five switch strings in this region are pairwise distinct, so none can be mistaken
        /// for another in an exact match.
        /// </summary>
        public const string ProgramAutoUpdatedStartArgs = "/auto";
        public const string ProgramUserUpdatedStartArgs = "/include";

        /// <summary>
        /// Plain device-name text with no case or spacing normalization, so a match against a
        /// reported device name must agree character for character.
        /// </summary>
        public const string BaseAudioDeviceName = "virtual-audio-capturer";

        #region 캡처 단축키 ID

        /// <summary>
        /// Hotkey IDs 200031 to 200039 run consecutively, one per capture mode named in the
        /// trailing comments, and 200051 and 200052 form a separate pair. Windows reports a pressed
        /// registered hotkey by putting its ID in the WM_HOTKEY wParam, so IDs must stay unique
        /// across all hotkeys that one window registers.
        /// </summary>
        public const int HotKeyCaptureIdFullScreen = 200031;        // 캡쳐 단축키 ALT : Id F1
        public const int HotKeyCaptureIdWindow = 200032;            // 캡쳐 단축키 ALT : Id F2
        public const int HotKeyCaptureIdUnitArea = 200033;          // 캡쳐 단축키 ALT : Id F3
        public const int HotKeyCaptureIdCustomSize = 200034;        // 캡쳐 단축키 ALT : Id F4
        public const int HotKeyCaptureIdSizeSpecified = 200035;     // 캡쳐 단축키 ALT : Id F5
        public const int HotKeyCaptureIdScroll = 200036;            // 캡쳐 단축키 ALT : Id F6
        public const int HotKeyCaptureIdVideo = 200037;             // 캡쳐 단축키 ALT : Id F7
        public const int HotKeyCaptureIdDrag_Circle = 200038;       // 캡쳐 단축키 ALT : Id F8
        public const int HotKeyCaptureIdDrag_Round = 200039;        // 캡쳐 단축키 ALT : Id F9

        public const int HotKey_PrintScreenKeyCaprue = 200051;      // 캡처 단축키 PRINTSCREEN 키
        public const int HotKey_VideoRecordingStartEnd = 200052;    // 녹화 단축키 PRINTSCREEN 키

        /// <summary>
        /// 0x0312 is the standard Win32 WM_HOTKEY message number. It is kept as an int so it
        /// compares directly with the int message argument of a WPF window hook.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;

        #endregion

        #region 캡처 컨트롤 

        /// <summary>
        /// These sizes are doubles, matching the double type WPF uses for Width and Height, so they
        /// assign without a cast. The scroll message box is 220 by 60 and the size-information box
        /// is 140 by 40.
        /// </summary>
        public const double CaptureControlScrollMsgWidth = 220;
        public const double CaptureControlScrollMsgHeight = 60;
        public const double CaptureControlSizeInfoWidth = 140;
        public const double CaptureControlSizeInfoHeight = 40;
        /// <summary>
        /// 0.6 lies inside the 0-to-1 range WPF opacity accepts and leaves the size box 60 percent
        /// opaque.
        /// </summary>
        public const double CaptureControlSizeInfoOpacity = 0.6;
        /// <summary>
        /// Location expansions are ints, with X at 40 and Y at 20, so the horizontal offset is
        /// twice the vertical one; unlike the sizes above they take no fractional value.
        /// </summary>
        public const int CaptureControlLocationExpantionX = 40;
        public const int CaptureControlLocationExpantionY = 20;
        /// <summary>
        /// A single value, 150, serves for both the width and the height expansion.
        /// </summary>
        public const int CaptureControlSizeExpantionWidthHeight = 150;
        /// <summary>
        /// Minimum capture size of 10.0, the same magnitude as DrawingShapeEndRangePixel below but
        /// typed double rather than int.
        /// </summary>
        public const double CaptureMinSize = 10.0;

        #endregion

        #region 도형 그리기

        /// <summary>
        /// 도형 종료에 대한 범위
        /// </summary>
        public const int DrawingShapeEndRangePixel = 10;

        #endregion

        #endregion

        #region singleton

        /// <summary>
        /// With its default thread-safety mode, Lazy&lt;T&gt; runs the factory once even when
        /// several threads read Instance at the same moment. It also defers construction, and with
        /// it the file-version and path lookups, until the first read.
        /// </summary>
        private static readonly Lazy<Global> instance = new Lazy<Global>(() => new Global());

        public static Global Instance
        {
            get
            {
                // Value creates the object on first access and returns that same object afterward,
                // so changes to IsNew or Culture made through Instance are seen by every later
                // reader of Instance.
                return instance.Value;
            }
        }

        #endregion

        /// <summary>
        /// The constructor is public, so new Global() gives a separate object whose IsNew and
        /// Culture are independent of the one held by Instance.
        /// </summary>
        public Global()
        {
            // CornerRadius is get-only, so it can be assigned only here or in an initializer;
            // CornerRadius(5) sets all four corners to 5.
            CaptureControlSizeInfoCornerRadius = new CornerRadius(5);
        }

        /// <summary>
        /// 신규 버전 Flag
        /// 캡처 1회 이상 실행 시 False 처리
        /// </summary>
        public bool IsNew { get; set; } = true;

        public bool IsTestMode { get; }

        /// <summary>
        /// 속성창의 버전
        /// </summary>
        /////---어셈블리정보(속성) 버전 정보가 변경하면 여기 수정!!!------------------------------------
        public string AppVer { get; } = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        #region 컨트롤 디자인 정보

        /// <summary>
        /// 캡처 크기정보 모서리 둥글기
        /// </summary>
        public CornerRadius CaptureControlSizeInfoCornerRadius { get; }

        #endregion

        #region 프로그램 정보

        /// <summary>
        /// 버전 업데이트 및 주요사항 정보
        /// </summary>
        /////---업데이트 주기: 주요 변경사항 마다 혹은 될 수 있으면 자주 업데이트 요청 드립니다.------------------------------------
        public List<AppVersionInfoDataContext> AppVerInfo { get; } = new()
        {
            new AppVersionInfoDataContext() { 
                AppVer = "2.0.2.0", 
                UpdateDate = "2026.03.03", 
                ProductCode = "",
                NewPeature = "",
                Improvements = "성능 개선 및 안정성 향상\nUI 디자인 최적화\n오류수정",
                PrivateContent =
@"편집화면 리본메뉴 스크롤버튼 적용
ColorPicker Custom 적용
둥글기값 %로 변경
자르기 오버레이 이미지 밖까지 적용
테스크바에서 메인프로그램 클릭 시 최소화
모자이크 Z-index 최하위 설정
설정 변경내용 있을 때만 저장버튼 활성화
녹화기능 실행 시 ffmpeg 대기 시간 동안 Indicator화면 추가
각종 녹화 오류 에러메시지 추가
캡처 메인기능 리펙토링
프린트 오류 수정
인스톨러 0682f0e2적용
신규 번역 적용
편집도구 6개 및 녹화도구 속성 값 Config 저장 및 불러오기 기능 추가
편집화면 마우스 가로 스크롤 적용
모양캡처 영역설정 중 모니터 배율에 따라 dim영역 어긋나는 오류 수정
모양캡처결과 편집도구 초기화버튼 기능 오류 수정
AudioSniffer 인스톨러에서 설치/삭제 적용
인스톨러 설치/삭제/업데이트 오류 결과 서버 전송
업데이터 스케줄러 트리거 LogOn 추가
Print 단축키 추가
스크롤캡처 결과 편집 중 모자이크 도구 오류 수정"
            },
            new AppVersionInfoDataContext() { 
                AppVer = "2.0.1.0", 
                UpdateDate = "2026.02.10", 
                ProductCode = "",
                NewPeature = "바로가기 아이콘 교체 및 안정성 개선",
                Improvements = "",
                PrivateContent = ""
            },
            new AppVersionInfoDataContext() { 
                AppVer = "2.0.0.0", 
                UpdateDate = "2025.12.31", 
                ProductCode = "",
                NewPeature =
@"도형캡처(원형캡처, 라운드캡처) 추가
로그인/포인트 기능 추가",
                Improvements = "",
                PrivateContent =
@"API v2로 변경 및 로그인/포인트 기능 추가에 따라 버전 major 올림"

            },
            new AppVersionInfoDataContext() {
                AppVer = "1.4.0.0",
                UpdateDate = "2025.12.02",
                ProductCode = "",
                NewPeature =
@"64비트 운영체제 환경에 맞춰 최적화
녹화 시 마이크 녹음 기능 추가",
                Improvements =
@"단축키 등록 오류 수정
녹화도구 최소화 가능하도록 수정
프린트 버튼 아이콘 변경
편집 도구 속성 중 투명도를 불투명도로 명칭 변경",
                PrivateContent =
@"녹화 파일 실행 오류 문제 수정
공통 인스톨러로 통합
해당 버전에서만 업데이트 시 바탕화면 바로가기 추가"

            },

            new AppVersionInfoDataContext() {
                AppVer = "1.3.1.1",
                UpdateDate = "2025.08.29",
                ProductCode = "{DCAD8977-A6B1-4A88-81B7-DBB91EEC8A30}",
                NewPeature = "",
                Improvements =
@"프로그램 아이콘 깨짐 수정
간편캡처 캡처크기표시 컨트롤 표시 타이밍 변경
캡처 영역 테두리 색상 수정",
                PrivateContent =
@"업데이트 시 바탕화면 바로가기 생성 기능 제거"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.3.1.0",
                UpdateDate = "2025.08.26",
                ProductCode = "{06BE2AA8-13C8-45C5-BC07-8F19F2E9015F}",
                NewPeature = "'간편캡처 중 돋보기 표시' 옵션 추가",
                Improvements =
@"프로그램 아이콘 변경
간편캡처 캡처크기출력 컨트롤 위치 변경
캡처 영역 테두리 굵기 수정",
                PrivateContent =
@"인스톨러 설치 및 업데이트 완료 API에 AdAgree값을 false로만 보내는 오류 수정
"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.3.0.0",
                UpdateDate = "2025.07.21",
                ProductCode = "{1A3BD89C-2D8C-4708-95E7-295D6FB4BE9C}",
                NewPeature =
@"영어,일본어,중국어(번체) 언어 설정 기능 추가
캡처 결과로 구글이미지 검색하는 기능 추가",
                Improvements = "간편캡처 돋보기 로직 변경",
                PrivateContent = "API 서버를 ezLab으로 변경"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.6",
                UpdateDate = "2025.06.09",
                ProductCode = "{293AA549-943B-45F0-80D5-9D24DDD9D9C4}",
                NewPeature =
@"편집화면 도형의 투명도 설정 기능 추가
메뉴 순서 편집 기능 추가
테두리 편집 기능 추가
팁 메시지 표출 기능 추가",
                Improvements =
@"녹화 기능에 가상 오디오 장치 추가 및 기본값 설정
캡처, 영상녹화 저장 시 파일명 포맷 변경(yyyyMMddHHmmss -> yyyy_MMdd_HHmmss)",
                PrivateContent =
@"편집도구 색상 추가 시 10개 이상일 때 하나씩 제거
편집화면 도구 아이콘 크기 동적으로 변경"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.5",
                UpdateDate = "2025.04.15",
                ProductCode = "{6F7922CE-3D82-441A-8855-F448E17B9BC3}",
                NewPeature =
@"캡처 후 메인화면 열기 옵션 추가
자동 실행 시 메인화면 표시되지 않도록 수정",
                Improvements = "",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.4",
                UpdateDate = "2025.04.10",
                ProductCode = "{C08E31D1-63DF-492D-92A2-D34579643E37}",
                NewPeature = 
@"문의하기 기능 추가
신규 기능에 대해 New아이콘 추가",
                Improvements = "녹화 영역이 화면을 벗어났을 때 벗어난 부분을 여백 처리",
                PrivateContent = "sch3 API 추가(Updater)"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.3",
                UpdateDate = "2025.04.03",
                ProductCode = "{FD95876D-4336-49B4-91A1-5464CD6A4FA1}",
                NewPeature =
@"캡처 시, 캡처 영역 외 부분에 Dim 효과 적용
주요 버튼 툴팁 추가",
                Improvements = "편집화면을 열 때, 메인화면 보다 상위에 노출 되도록 수정",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.2",
                UpdateDate = "2025.03.26",
                ProductCode = "{B2080D4A-03F6-4224-ADD5-BA30FFF6E9AA}",
                NewPeature = "설치 및 업데이트 UI 변경",
                Improvements = "",
                PrivateContent =
@"설치 시 AD 체크박스 표시 기준 변경
설치 시 바로가기 추가 로직 변경
자동업데이트 7일간 미표시 기능 제거"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.2.0",
                UpdateDate = "2025.02.24",
                ProductCode = "{BF99C6BE-DF56-48ED-83B8-9FF5ED7CBD67}",
                NewPeature = "화면녹화 기능 추가",
                Improvements = "",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.1.4",
                UpdateDate = "2025.01.09",
                ProductCode = "{373235B6-1719-48DE-A7A1-D40E8B814028}",
                NewPeature = "",
                Improvements =
@"다중모니터 배율에 따른 캡처 영역 오류 수정
저장 위치 기본 값 변경
스크롤 캡처 중 메모리 최적화
편집 도구(펜, 하이라이트, 배경제거)그리기 시 펜이 번지는 현상 수정
캡처 후 바로 저장 시 저장 위치 선택 화면을 캡처하는 오류 수정",
                PrivateContent =
@"일본어 추가
일부 기능 안내 텍스트 수정
일본어 추가에 따라 일부 컨트롤 크기 조정
편집화면 위치 저장 관리 기능 추가"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.1.3",
                UpdateDate = "2024.12.20",
                ProductCode = "{DFF8CE6E-0678-4BDC-BFE8-AA63CC444D37}",
                NewPeature = "",
                Improvements = "다중모니터 배율에 따른 오류 일부 수정",
                PrivateContent = "로그 생성 오류 수정"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.1.1",
                UpdateDate = "2024.12.17",
                ProductCode = "{80AB0ADC-11A8-4E83-86E3-9253F5972A7A}",
                NewPeature = 
@"배경 및 전경 제거 기능 추가
메인화면 저장폴더 열기 버튼 추가
업데이트 내역 표출 기능 추가",
                Improvements =
@"프로그램 자동 실행 시 화면에 미표출 되도록 수정
지우개 기능 수정",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.1.0",
                UpdateDate = "2024.12.11",
                ProductCode = "{FECB4ABC-1D78-4566-859A-CAFB39625696}",
                NewPeature = "",
                Improvements =
@"프로그램 자동 업데이트 기능 고도화
모자이크 강도 기본값 '중'으로 변경
클립보드 복사 오류 수정
간편캡처 돋보기 화면 경계 벗어나지 않도록 수정
캡쳐 취소 기능 오류 수정",
                PrivateContent =
@"배경제거 관련 DLL추가
업데이터 코드서명 추가"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.0.38",
                UpdateDate = "2024.12.02",
                ProductCode = "{78C4B335-ADA7-42A7-A839-0E5F2321E8D3}",
                NewPeature = "",
                Improvements = "클립보드 복사 오류 수정",
                PrivateContent =
@"Uninstall 시 통계 API 2번 호출되는 오류 수정
v1.0.37 자동업데이트 오류 수정"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.0.36",
                UpdateDate = "2024.11.28",
                ProductCode = "{A6350759-645A-4F78-980B-69BA28ABFB40}",
                NewPeature = "",
                Improvements =
@"도형 그리기 중 취소시 생기는 버그 수정
환경설정 저장 오류 수정",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.0.32",
                UpdateDate = "2024.11.20",
                ProductCode = "{D88B3EE3-FFF8-4DFE-A5A7-282B2B7CEF72}",
                NewPeature = "",
                Improvements = "편집 창에서 색상 변경되지 않는 버그 수정",
                PrivateContent = "Config 데이터 위치 Appdata로 변경"
            },

            new AppVersionInfoDataContext() {
                AppVer = "1.0.29",
                UpdateDate = "2024.11.18",
                ProductCode = "{8CE3D43F-6B0B-4E92-9F7F-D05C52DF82CE}",
                NewPeature = "프로그램 자동 실행 시 화면에서 숨김(트레이에만 존재하도록)",
                Improvements = "",
                PrivateContent = ""
            },

            new AppVersionInfoDataContext() {
                AppVer = "0.0.4",
                UpdateDate = "2024.11.12",
                ProductCode = "{1E8C2A5C-8459-487E-8180-91AF82F90EA1}",
                NewPeature = "베타버전",
                Improvements = "",
                PrivateContent = ""
            },
        };

        /// <summary>
        /// 설정 언어
        /// </summary>
        public string Culture = System.Globalization.CultureInfo.CurrentUICulture.Name;

        #region 설정파일 경로

        /// <summary>
        /// 현재 위치
        /// </summary>
        public readonly string LocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// 이전 버전의 설정 파일 경로
        /// </summary>
        /////---설정파일 및 폴더 위치 변경 정보------------
        public readonly string OldConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ezCapture", "config.json");

        #endregion
        #endregion
    }
}
