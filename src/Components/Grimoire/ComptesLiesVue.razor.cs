/*
 * Shows the current player's linked accounts and lets them edit those links. It loads the link
 * state from the API on first render, then lists the master account and each linked account. It
 * also offers two forms: one links another account already kept in the session, and one creates a
 * secondary account through an emailed code. Every API call goes through Faire, which owns the
 * busy flag and the banner's error and info text, and afterwards re-checks which account is
 * selected. An API error whose code is "bientot" replaces the list and both forms with a
 * coming-soon message. Creer must succeed before Confirmer can be reached, because only then is
 * the code form rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
namespace garnevan.sydario.com.Components.Grimoire;
/// <summary>
/// Holds all of its state in private fields and re-renders through the event callbacks it creates
/// with itself as receiver, so each handler's changes show without an explicit refresh.
/// </summary>
public class ComptesLiesVue : Microsoft.AspNetCore.Components.ComponentBase{[Microsoft.AspNetCore.Components.InjectAttribute] private SessionBriberix Session{get;set;}
[Microsoft.AspNetCore.Components.InjectAttribute] private IApiBriberix Api{get;set;}
/// <summary>
/// _etat stays null until a load succeeds, and the view shows a loading component while it is null.
/// _bientot is set only by a "bientot" error and nothing clears it. _occupe disables every action
/// button while a call is running. _codeEnvoye switches the creation section between its two forms.
/// </summary>
private Services.Api.ComptesLies? _etat;private bool _bientot;private bool _occupe;private string? _erreur;private string? _info;private bool _codeEnvoye;
/// <summary>
/// _sorte starts as "secondaire" and can only become "famille" through the select. _autre holds the
/// Id of the account chosen for linking, and 0 means none.
/// </summary>
private string _sorte="secondaire";private string _note="",_nouveauNom="",_nouveauCourriel="",_code="",_motDePasse="";private long _autre;
/// <summary>
/// Keeps the session's accounts that are neither the current player, nor already linked, nor the
/// master. When _etat is null, the All test yields null, and null != false is true, so nothing is
/// excluded by links. Example: session Ids {1,2,3}, Moi 1, a link to 2 and no master give [3].
/// </summary>
private IReadOnlyList<CompteGarde> AutresComptes=>[..Session.Comptes.Where(c=>c.Id!=Session.Moi?.Id&&_etat?.Comptes.All(l=>l.Joueur.Id!=c.Id)!=false&&_etat?.Maitre?.Id!=c.Id)];
/// <summary>
/// Faire swallows any ApiErreur. A failed first load with another code therefore leaves _etat null,
/// and the loading component keeps showing under the banner's error.
/// </summary>
protected override async Task OnInitializedAsync()=>await Faire(async()=>_etat=await Api.ComptesLiesAsync());
// Une action des comptes liés : le bandeau donne le retour, et la liste s'actualise d'elle-même — le clic est alors clairement entendu.
async Task Faire(Func<Task>action,string?succes=null){_occupe=true;_erreur=null;_info=null;try{await action();_info=succes;if(_autre==0||AutresComptes.All(c=>c.Id!=_autre))_autre=AutresComptes.FirstOrDefault()?.Id??0;}catch(Services.Api.ApiErreur e)when(e.Code=="bientot"){_bientot=true;}catch(Services.Api.ApiErreur e){_erreur=e.Message;}finally{_occupe=false;}}
/// <summary>
/// Looks the selection up again in AutresComptes and does nothing if it is gone. The account's
/// Jeton is sent rather than its Id. After success, Faire re-picks _autre: if 3 was the only
/// candidate and is now linked, the list is empty and _autre becomes 0. The note is cleared only
/// when the call succeeds, so a failure keeps what was typed.
/// </summary>
Task Lier(){var autre=AutresComptes.FirstOrDefault(c=>c.Id==_autre);if(autre==null)return Task.CompletedTask;return Faire(async()=>{_etat=await Api.LierCompteAsync(autre.Jeton,_sorte,_note.Trim());_note="";},$"{T.F("{0} est maintenant lié à ton compte.",autre.Nom)}");}
/// <summary>
/// Sends the linked player's Id and replaces _etat with the server's response, so the row
/// disappears without a separate reload.
/// </summary>
Task Delier(Services.Api.CompteLie c)=>Faire(async()=>_etat=await Api.DelierCompteAsync(c.Joueur.Id),T.X("Comptes déliés. Le lien reste dans l'historique."));
/// <summary>
/// The name is trimmed and lowercased and the email trimmed before sending. No success text is
/// passed, so the banner stays empty and the appearance of the code form is the only feedback.
/// </summary>
Task Creer()=>Faire(async()=>{await Api.CreerCompteSecondaireAsync(_nouveauNom.Trim().ToLowerInvariant(),_nouveauCourriel.Trim());_codeEnvoye=true;});
/// <summary>
/// Keeps the returned account in the session before reloading the link state. If the reload then
/// fails, the account is already kept and the form already reset, and _etat keeps its previous
/// value while the banner shows the error.
/// </summary>
Task Confirmer()=>Faire(async()=>{var r=await Api.ConfirmerCompteSecondaireAsync(_code.Trim(),_motDePasse);Session.GarderAutreCompte(r);_codeEnvoye=false;_code=_motDePasse=_nouveauNom=_nouveauCourriel="";_etat=await Api.ComptesLiesAsync();},T.X("Le compte secondaire est créé, et connecté dans Mes comptes."));
/// <summary>
/// Sequence numbers are constants tied to each position in this method, which lets the renderer
/// match frames between renders. Branches and loops reuse the same numbers each time.
/// </summary>
protected override void BuildRenderTree(RenderTreeBuilder __builder){__builder.OpenElement(0, "section");
__builder.AddAttribute(1, "class", "cadre");__builder.OpenElement(2, "h2");__builder.AddAttribute(3, "class", "titre");
__builder.AddContent(4, T.X("Comptes liés"));__builder.CloseElement();__builder.AddMarkupContent(5, "\n    ");
__builder.OpenElement(6, "p");__builder.AddContent(7, T.X("Un compte secondaire (ton smurf déclaré) ou un membre de ta famille qui joue sur le même ordinateur : déclaré ici, il n\'est pas pris pour un compte multiple."));
__builder.CloseElement();__builder.AddMarkupContent(8, "\n    ");__builder.OpenComponent<Bandeau>(9);
__builder.AddComponentParameter(10, "Erreur", _erreur);__builder.AddComponentParameter(11, "Info", _info);__builder.CloseComponent();
// The coming-soon message takes precedence over the loading state and the list, even when _etat
// was loaded before the error.
if(_bientot){__builder.OpenElement(12, "p");__builder.AddAttribute(13, "class", "vide");
__builder.AddContent(14, T.X("Bientôt dans l\'application : le serveur n\'a pas encore les comptes liés."));__builder.CloseElement();}else 
if(_etat is null){__builder.OpenComponent<Chargement>(15);__builder.CloseComponent();}else{
__builder.OpenElement(16, "ul");__builder.AddAttribute(17, "class", "liste");
// The master row has no unlink button. It is marked as the current player when its Id matches
// Session.Moi.
if(_etat.Maitre is{ } m){
__builder.OpenElement(18, "li");__builder.OpenElement(19, "span");
__builder.AddAttribute(20, "class", "portrait");__builder.OpenElement(21, "span");
__builder.AddAttribute(22, "class", "portrait-medaillon");
__builder.OpenComponent<Avatar>(23);__builder.AddComponentParameter(24, "Url", m.Avatar);__builder.AddComponentParameter(25, "Nom", m.Nom);
__builder.CloseComponent();__builder.CloseElement();
__builder.AddMarkupContent(26, "\n                        ");__builder.OpenElement(27, "span");__builder.AddAttribute(28, "class", "portrait-texte");
__builder.OpenElement(29, "strong");__builder.AddAttribute(30, "class", "portrait-nom");
__builder.AddContent(31, m.Nom);__builder.CloseElement();__builder.AddMarkupContent(32, "\n                            ");
__builder.OpenElement(33, "span");__builder.AddAttribute(34, "class", "portrait-details");__builder.AddContent(35, T.X("compte maître"));
__builder.AddContent(36, m.Id==Session.Moi?.Id?T.X(" · toi"):"");__builder.CloseElement();
__builder.CloseElement();__builder.CloseElement();
__builder.CloseElement();}
// Each linked row shows its kind, its note when the note is non-empty, and a marker when it is the
// current player. Any kind other than "famille" is labelled as a secondary account.
foreach(var c in _etat.Comptes){__builder.OpenElement(37, "li");
__builder.OpenElement(38, "span");__builder.AddAttribute(39, "class", "portrait");
__builder.OpenElement(40, "span");__builder.AddAttribute(41, "class", "portrait-medaillon");
__builder.OpenComponent<Avatar>(42);
__builder.AddComponentParameter(43, "Url", c.Joueur.Avatar);__builder.AddComponentParameter(44, "Nom", c.Joueur.Nom);__builder.CloseComponent();
__builder.CloseElement();__builder.AddMarkupContent(45, "\n                        ");
__builder.OpenElement(46, "span");__builder.AddAttribute(47, "class", "portrait-texte");
__builder.OpenElement(48, "strong");__builder.AddAttribute(49, "class", "portrait-nom");__builder.AddContent(50, c.Joueur.Nom);__builder.CloseElement();
__builder.AddMarkupContent(51, "\n                            ");__builder.OpenElement(52, "span");__builder.AddAttribute(53, "class", "portrait-details");
__builder.AddContent(54, c.Sorte=="famille"?T.X("famille"):T.X("compte secondaire"));__builder.AddContent(55, string.IsNullOrEmpty(c.Note)?"":$" · {c.Note}");
__builder.AddContent(56, c.Joueur.Id==Session.Moi?.Id?T.X(" · toi"):"");__builder.CloseElement();
__builder.CloseElement();__builder.CloseElement();__builder.AddMarkupContent(57, "\n                    ");__builder.OpenElement(58, "button");
__builder.AddAttribute(59, "class", "lien-plume danger");__builder.AddAttribute(60, "type", "button");__builder.AddAttribute(61, "disabled", _occupe);
// Each iteration of foreach has its own c, so every row's button unlinks that row's account.
__builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,()=>Delier(c)));
__builder.AddContent(63, T.X("Délier"));__builder.CloseElement();__builder.CloseElement();}
// The empty message appears after the list, which is still rendered and may contain the master row
// alone.
__builder.CloseElement();if(_etat.Comptes.Count==0){
__builder.OpenElement(64, "p");__builder.AddAttribute(65, "class", "vide");__builder.AddContent(66, T.X("Aucun compte lié."));__builder.CloseElement();}
__builder.OpenElement(67, "p");__builder.AddAttribute(68, "class", "sous-texte");
// The limits come from the server's state and are only displayed. This component does not enforce
// them.
__builder.AddContent(69, T.F("Au plus {0} comptes secondaires et {1} membres de la famille. Délier laisse une trace dans l\'historique.",_etat.MaxSecondaires,_etat.MaxFamille));
__builder.CloseElement();}__builder.CloseElement();
// Both forms require a loaded state and no coming-soon flag, so they never show while loading or
// after a "bientot" error.
if(!_bientot&&_etat is not null){__builder.OpenElement(70, "div");__builder.AddAttribute(71, "class", "grille-2");
__builder.OpenElement(72, "section");__builder.AddAttribute(73, "class", "cadre");
__builder.OpenElement(74, "h2");__builder.AddAttribute(75, "class", "titre");__builder.AddContent(76, T.X("Lier un compte de cette application"));
// With no candidate accounts, the form is replaced by a link to the accounts page, so Lier cannot
// run with an empty list.
__builder.CloseElement();if(AutresComptes.Count==0){__builder.OpenElement(77, "p");
__builder.AddAttribute(78, "class", "vide");__builder.AddContent(79, T.X("Connecte d\'abord l\'autre compte dans l\'application (Mes comptes → Ajouter un compte), puis reviens ici."));
__builder.CloseElement();__builder.AddMarkupContent(80, "\n                ");__builder.OpenElement(81, "a");
__builder.AddAttribute(82, "class", "bouton-plume");__builder.AddAttribute(83, "href", "comptes");__builder.AddContent(84, T.X("Mes comptes"));
__builder.CloseElement();}else{__builder.OpenElement(85, "form");
// PreventDefault stops the browser's own form submission, so the submit only runs Lier.
__builder.AddAttribute(86, "class", "formulaire");__builder.AddAttribute(87, "onsubmit", EventCallback.Factory.Create<System.EventArgs>(this,Lier));
__builder.AddEventPreventDefaultAttribute(88, "onsubmit", true);
__builder.OpenElement(89, "label");__builder.AddAttribute(90, "class", "champ");
__builder.OpenElement(91, "span");__builder.AddContent(92, T.X("Le compte"));__builder.CloseElement();__builder.AddMarkupContent(93, "\n                        ");
// The binder parses the chosen option's value into a long and writes it to _autre. Each option's
// value is an account Id, so the select and AutresComptes stay in step.
__builder.OpenElement(94, "select");__builder.AddAttribute(95, "value", BindConverter.FormatValue(_autre));__builder.AddAttribute(96, "onchange", EventCallback.Factory.CreateBinder<System.Int64>(this,__value=>_autre=__value,_autre));
__builder.SetUpdatesAttributeName("value");foreach(var c in AutresComptes){
__builder.OpenElement(97, "option");__builder.AddAttribute(98, "value", c.Id);__builder.AddContent(99, c.Nom);__builder.CloseElement();}
__builder.CloseElement();
__builder.CloseElement();__builder.AddMarkupContent(100, "\n                    ");__builder.OpenElement(101, "label");
__builder.AddAttribute(102, "class", "champ");__builder.OpenElement(103, "span");
__builder.AddContent(104, T.X("C\'est"));__builder.CloseElement();__builder.AddMarkupContent(105, "\n                        ");
__builder.OpenElement(106, "select");__builder.AddAttribute(107, "value", BindConverter.FormatValue(_sorte));
__builder.AddAttribute(108, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_sorte=__value,_sorte));__builder.SetUpdatesAttributeName("value");
__builder.OpenElement(109, "option");__builder.AddAttribute(110, "value", "secondaire");
__builder.AddContent(111, T.X("mon compte secondaire"));__builder.CloseElement();__builder.AddMarkupContent(112, "\n                            ");
__builder.OpenElement(113, "option");__builder.AddAttribute(114, "value", "famille");__builder.AddContent(115, T.X("un membre de ma famille"));
__builder.CloseElement();__builder.CloseElement();
// The note field only appears for "famille", and its 80-character limit is enforced by the browser
// alone.
__builder.CloseElement();if(_sorte=="famille"){
__builder.OpenElement(116, "label");__builder.AddAttribute(117, "class", "champ");
__builder.OpenElement(118, "span");__builder.AddContent(119, T.X("Qui est cette personne ?"));__builder.CloseElement();__builder.AddMarkupContent(120, "\n                            ");
__builder.OpenElement(121, "input");__builder.AddAttribute(122, "maxlength", "80");__builder.AddAttribute(123, "placeholder", T.X("mon frère, ma conjointe, mon fils…"));
__builder.AddAttribute(124, "value", BindConverter.FormatValue(_note));__builder.AddAttribute(125, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_note=__value,_note));
__builder.SetUpdatesAttributeName("value");__builder.CloseElement();__builder.CloseElement();}
__builder.OpenElement(126, "button");__builder.AddAttribute(127, "class", "bouton");
// For "famille", the button stays disabled until the trimmed note has at least two characters. For
// example, " a " trims to "a", has length 1, and keeps it disabled.
__builder.AddAttribute(128, "type", "submit");__builder.AddAttribute(129, "disabled", _occupe||(_sorte=="famille"&&_note.Trim().Length<2));
__builder.OpenElement(130, "span");__builder.AddAttribute(131, "class", "cire");__builder.OpenComponent<Ornements.Icone>(132);
__builder.AddComponentParameter(133, "Nom", "lien");__builder.AddComponentParameter(134, "Taille", 22);__builder.CloseComponent();__builder.CloseElement();
__builder.AddContent(135, T.X("Lier"));__builder.CloseElement();__builder.CloseElement();}
__builder.CloseElement();__builder.AddMarkupContent(136, "\n\n        ");
__builder.OpenElement(137, "section");__builder.AddAttribute(138, "class", "cadre");
__builder.OpenElement(139, "h2");__builder.AddAttribute(140, "class", "titre");__builder.AddContent(141, T.X("Créer un compte secondaire"));
__builder.CloseElement();
// The first form asks for the name and email. Once Creer succeeds, the second form asks for the
// code and password.
if(!_codeEnvoye){__builder.OpenElement(142, "form");
__builder.AddAttribute(143, "class", "formulaire");__builder.AddAttribute(144, "onsubmit", EventCallback.Factory.Create<System.EventArgs>(this,Creer));
__builder.AddEventPreventDefaultAttribute(145, "onsubmit", true);
__builder.OpenElement(146, "label");__builder.AddAttribute(147, "class", "champ");
__builder.OpenElement(148, "span");__builder.AddContent(149, T.X("Nom d\'utilisateur du nouveau compte"));__builder.CloseElement();
__builder.OpenElement(150, "input");__builder.AddAttribute(151, "maxlength", "24");
// These bindings update on the change event, so a text field's value, and the button's disabled
// state that depends on it, update when the field loses focus rather than on each keystroke.
__builder.AddAttribute(152, "value", BindConverter.FormatValue(_nouveauNom));__builder.AddAttribute(153, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_nouveauNom=__value,_nouveauNom));
__builder.SetUpdatesAttributeName("value");__builder.CloseElement();
__builder.CloseElement();__builder.AddMarkupContent(154, "\n                    ");__builder.OpenElement(155, "label");
__builder.AddAttribute(156, "class", "champ");__builder.OpenElement(157, "span");
__builder.AddContent(158, T.X("Son courriel (différent du tien)"));__builder.CloseElement();
__builder.OpenElement(159, "input");__builder.AddAttribute(160, "type", "email");__builder.AddAttribute(161, "maxlength", "120");
__builder.AddAttribute(162, "value", BindConverter.FormatValue(_nouveauCourriel));__builder.AddAttribute(163, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_nouveauCourriel=__value,_nouveauCourriel));
__builder.SetUpdatesAttributeName("value");__builder.CloseElement();
__builder.CloseElement();__builder.AddMarkupContent(164, "\n                    ");__builder.OpenElement(165, "button");
__builder.AddAttribute(166, "class", "bouton-plume");__builder.AddAttribute(167, "type", "submit");
// Enabled only when the trimmed name has at least three characters and the email contains an '@'.
// Nothing more is checked here.
__builder.AddAttribute(168, "disabled", _occupe||_nouveauNom.Trim().Length<3||!_nouveauCourriel.Contains('@'));__builder.AddContent(169, T.X("Envoyer le code"));
__builder.CloseElement();__builder.CloseElement();}else{
__builder.OpenElement(170, "form");__builder.AddAttribute(171, "class", "formulaire");
__builder.AddAttribute(172, "onsubmit", EventCallback.Factory.Create<System.EventArgs>(this,Confirmer));
__builder.AddEventPreventDefaultAttribute(173, "onsubmit", true);__builder.OpenElement(174, "p");
// Shows the email as it was typed, untrimmed, even though Creer sent the trimmed value.
__builder.AddAttribute(175, "class", "sous-texte");__builder.AddContent(176, T.F("Un code à 6 chiffres vient de partir à {0}. Il est valide 15 minutes.",_nouveauCourriel));
__builder.CloseElement();__builder.AddMarkupContent(177, "\n                    ");__builder.OpenElement(178, "label");
__builder.AddAttribute(179, "class", "champ");__builder.OpenElement(180, "span");
__builder.AddContent(181, T.X("Code reçu par courriel"));__builder.CloseElement();
__builder.OpenElement(182, "input");__builder.AddAttribute(183, "maxlength", "6");__builder.AddAttribute(184, "inputmode", "numeric");
__builder.AddAttribute(185, "autocomplete", "one-time-code");__builder.AddAttribute(186, "value", BindConverter.FormatValue(_code));
__builder.AddAttribute(187, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_code=__value,_code));__builder.SetUpdatesAttributeName("value");
__builder.CloseElement();__builder.CloseElement();__builder.AddMarkupContent(188, "\n                    ");
__builder.OpenElement(189, "label");__builder.AddAttribute(190, "class", "champ");
__builder.OpenElement(191, "span");__builder.AddContent(192, T.X("Mot de passe du nouveau compte"));__builder.CloseElement();
__builder.OpenElement(193, "input");__builder.AddAttribute(194, "type", "password");
__builder.AddAttribute(195, "minlength", "8");__builder.AddAttribute(196, "autocomplete", "new-password");__builder.AddAttribute(197, "value", BindConverter.FormatValue(_motDePasse));
__builder.AddAttribute(198, "onchange", EventCallback.Factory.CreateBinder<System.String>(this,__value=>_motDePasse=__value,_motDePasse));__builder.SetUpdatesAttributeName("value");
__builder.CloseElement();__builder.CloseElement();__builder.AddMarkupContent(199, "\n                    ");
__builder.OpenElement(200, "div");__builder.AddAttribute(201, "class", "ligne-actions");
__builder.OpenElement(202, "button");__builder.AddAttribute(203, "class", "bouton");__builder.AddAttribute(204, "type", "submit");
// The trimmed code must be exactly six characters long, and the password, which is not trimmed,
// must have at least eight.
__builder.AddAttribute(205, "disabled", _occupe||_code.Trim().Length!=6||_motDePasse.Length<8);__builder.OpenElement(206, "span");
__builder.AddAttribute(207, "class", "cire");__builder.OpenComponent<Ornements.Icone>(208);__builder.AddComponentParameter(209, "Nom", "plus");
__builder.AddComponentParameter(210, "Taille", 22);__builder.CloseComponent();__builder.CloseElement();__builder.AddContent(211, T.X("Créer le compte secondaire"));
__builder.CloseElement();__builder.AddMarkupContent(212, "\n                        ");__builder.OpenElement(213, "button");
// Going back only resets _codeEnvoye. The name and email remain filled, so the first form
// reappears ready to send again.
__builder.AddAttribute(214, "class", "lien-plume");__builder.AddAttribute(215, "type", "button");__builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,()=>{_codeEnvoye=false;}));
__builder.AddContent(217, T.X("Recommencer"));__builder.CloseElement();
__builder.CloseElement();__builder.CloseElement();}
__builder.OpenElement(218, "p");__builder.AddAttribute(219, "class", "sous-texte");
__builder.AddContent(220, T.X("Il est rattaché au tien et apparaît dans Mes comptes ; ton compte actuel reste actif."));__builder.CloseElement();
__builder.CloseElement();__builder.CloseElement();}
}}
